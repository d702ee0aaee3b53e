/*
 * Highlights a goal while a Player-tagged object is inside its trigger. Entering reports to the
 * milkshake, and Update then ramps the alpha along the curve over m_animationTime seconds. Leaving
 * reports again, resets the ramp and saves the curve value reached so far. Update then shrinks
 * that alpha by m_fadeOutPercentage each frame until it drops below 0.01.
 */
using UnityEngine;

public class GoalObject : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private float m_fadeOutPercentage = 0.75f;

    private float m_goalTime;

    private float m_currentTime;

    private float m_alphaAtLeave;
    #endregion

    #region Properties

    public AnimationCurve m_goalHighlightCurve;

    public float m_animationTime = 1f;

    #endregion Proeprties

    #region Unity Methods
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            Game.Instance.Milkshake.InGoal(this);
            m_goalTime = m_animationTime;
            // Cancels any fade left running from an earlier exit.
            m_alphaAtLeave = 0f;
        }
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            Game.Instance.Milkshake.OutOfGoal(this);
            m_alphaAtLeave = m_goalHighlightCurve.Evaluate(m_currentTime/m_animationTime);
            m_goalTime = 0f;
            m_currentTime = 0f;
        }
    }

    void Update()
    {
        if ( m_goalTime > m_currentTime )
        {
            m_currentTime = Mathf.Min(m_goalTime, m_currentTime + Time.deltaTime);
            Game.Instance.LevelManager.HighlightGoal(gameObject.name);
            Game.Instance.LevelManager.SetGoalAlpha(gameObject.name, m_goalHighlightCurve.Evaluate(m_currentTime / m_animationTime));
        }
        else if (m_alphaAtLeave > 0)
        {
            // The fade is geometric: starting from 1.0 with 0.75, it takes 17 frames to fall below
            // 0.01.
            m_alphaAtLeave *= m_fadeOutPercentage;
            Game.Instance.LevelManager.SetGoalAlpha(gameObject.name, m_alphaAtLeave);
            if (m_alphaAtLeave < 0.01f)
            {
                Game.Instance.LevelManager.UnhighlightGoal(gameObject.name);
            }
        }
    }

    #endregion Unity Methods
}
