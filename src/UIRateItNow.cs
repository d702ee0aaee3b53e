using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// Asks the player to rate the game once enough level changes have been counted. Any answer ends
/// the asking for good.
/// </summary>
public class UIRateItNow : MonoBehaviour
{
	#region Fields

	[Tooltip("Ask from this many calls of AttemptRateItNow on")]
	[SerializeField] private int m_attemptsBeforeAsking = 5;
	[SerializeField] private string m_title = "Rate Us";
	[SerializeField] private string m_message = "Enjoying the game? Please rate it!";
	[SerializeField] private string m_rateButton = "Rate";
	[SerializeField] private string m_declineButton = "No Thanks";
	[SerializeField] private string m_storeURL = "market://details?id=com.example.game";

	private bool m_asking = false;

	#endregion

	/// <summary>
	/// Called after each level change. Counts the call and asks when the count is reached.
	/// </summary>
	public void AttemptRateItNow()
	{
		if (m_asking || PlayerPrefs.HasKey("RateItNowDone"))
		{
			return;
		}

		int attempts = PlayerPrefs.GetInt("RateItNowCount") + 1;
		PlayerPrefs.SetInt("RateItNowCount", attempts);

		if (attempts >= m_attemptsBeforeAsking)
		{
			m_asking = true;
			NPBinding.UI.ShowAlertDialogWithMultipleButtons(m_title, m_message, new string[] { m_rateButton, m_declineButton }, (string _buttonPressed) =>
			{
				m_asking = false;
				PlayerPrefs.SetInt("RateItNowDone", 1);

				if (_buttonPressed == m_rateButton)
				{
					Application.OpenURL(m_storeURL);
				}
			});
		}
	}
}
