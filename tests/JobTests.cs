/*
 * Fourteen facts each start the game through Play, in a new temporary data folder or one seeded
 * with a saved level. Each drives the game with typed commands such as wait, pull, click and key,
 * then asserts on its fields, the stored cloud data, leaderboard scores and printed output.
 * Seeding needs an order: one start writes the level into the folder, and a second start on the
 * same Play.Folder reads it. Private fields are read by reflection, so renaming one such as
 * m_state fails at run time, not at compile time. Statics such as Play.Folder and Console.Out are
 * shared between tests, which Play's assembly attribute keeps from running in parallel.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AudienceNetwork;
using DarkTonic.MasterAudio;
using GooglePlayGames;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>
/// One test per job of PLAN "Jobs": the scene the example builds, played with its typed commands,
/// then checked on the game's state, the saves and what the stand-ins recorded.
/// </summary>
public class JobTests
{
	#region Helpers

	/// <summary>A fresh data folder whose save holds that level (a run that got there before).</summary>
	static void SaveAt(int level)
	{
		// With no folder given, Play.Start makes a new temporary folder and stores it in
		// Play.Folder, which the next start reopens.
		Play.Start();
		JCloudData.SetInt("Level", level);
		// The level reaches disk only on Save. A later start in Play.Folder then restores it, as
		// Job01 checks with level 3.
		JCloudData.Save();
	}

	/// <summary>A game started on a save at that level, past the splash, idle on the bar.</summary>
	static Game ReadyAt(int level)
	{
		SaveAt(level);
		// A second game in the same folder, run for 8 s, which is past the 7 s of splash, sign-in
		// and tutorial that Job01 times.
		return Play.Ready(Play.Folder);
	}

	static string State(Game game)
	{
		// Play.Field searches the runtime type and then each base type for the field. The value's
		// ToString text is compared with names such as "Idle" and "Sliding".
		return Play.Field<object>(game, "m_state").ToString();
	}

	/// <summary>What the action printed.</summary>
	static string Printed(Action action)
	{
		// Same capture as Play.Output, but for a direct call rather than typed commands.
		TextWriter console = Console.Out;
		StringWriter writer = new StringWriter();
		Console.SetOut(writer);
		try
		{
			action();
		}
		finally
		{
			// Restored in finally, so a throwing action doesn't leave later tests printing into
			// this writer.
			Console.SetOut(console);
		}
		return writer.ToString();
	}

	static string CloudSave()
	{
		string text = null;
		// text is set only if the callback runs before Read returns; otherwise null comes back.
		// The bytes are read as ASCII and searched as text by Job06.
		PlayGamesPlatform.Instance.SavedGame.Read("Game", (bool success, byte[] data) => text = Encoding.ASCII.GetString(data));
		return text;
	}

	#endregion

	[Fact]
	public void Job01_StartRestoresTheLevelThenSplashSignInAndPausingTutorial()
	{
		SaveAt(3);
		// Reopens the folder SaveAt wrote, so level 3 is active before any time passes.
		Game game = Play.Start(Play.Folder);
		Assert.Equal(3, game.LevelManager.ActiveLevelIndex);

		Play.Do("wait 2.5");
		// 2.5 s in: still on the splash, not yet signed in.
		Assert.False(Social.localUser.authenticated);

		Play.Do("wait 1");
		// At 3.5 s, sign-in is done and the tutorial holds the game paused with no glass spawned
		// yet.
		Assert.True(Social.localUser.authenticated);
		Assert.True(game.UI.IsPaused());
		Assert.True(game.Milkshake == null);

		Play.Do("wait 3.5");
		// At 7 s total, the tutorial has released the pause and the bar waits for a pull.
		Assert.False(game.UI.IsPaused());
		Assert.Equal("Idle", State(game));
	}

	[Fact]
	public void Job02_TapsShowTheHintMediumPullReachesTheGoalFullPullRestartsTheLevel()
	{
		Game game = Play.Ready();
		Play.Do("tap", "tap", "tap");
		Assert.NotNull(GameObject.Find("TutorialHint"));

		// Settled in the goal for half the 1 s delay, then shoved along it: the delay starts again.
		Play.Do("pull 2.5", "wait 2.5");
		// Set straight on the body, bypassing pull input, to move the glass while it sits in the
		// goal.
		game.Milkshake.GetComponent<Rigidbody2D>().velocity = new Vector2(1f, 0f);
		Play.Do("wait 0.9");
		// 0.9 s after the shove, past the 0.5 s the first wait left, the slide has not ended, so
		// the goal delay restarted.
		Assert.Equal("Sliding", State(game));
		Play.Do("wait 8");
		// The 2.5 pull completed challenge 0, so the level moved on to its second challenge.
		Assert.Equal(1, game.LevelManager.ActiveChallengeIndex);

		// A full pull overshoots: the glass smashes, the challenge fails and the level restarts at
		// challenge 0.
		string output = Play.Output("pull 5", "wait 8");
		Assert.Contains("play SmashGlassMedium", output);
		Assert.Contains("play ChallengeFail", output);
		Assert.Equal(0, game.LevelManager.ActiveChallengeIndex);
		Assert.Equal("Idle", State(game));
	}

	[Fact]
	public void Job03_LastChallengeCompletesTheLevelSavesAndReportsIt()
	{
		Game game = Play.Ready();
		PlayerPrefs.SetInt("Replay", 2); // two levels completed before: this third one shows an interstitial
		// A fresh game on level 0. Pull 2.5 clears the first challenge and pull 2.6 the last one,
		// which completes the level and, with Replay at 2, prints the interstitial's message.
		Assert.Contains("IronSource: interstitial shown and closed", Play.Output("pull 2.5", "wait 8", "pull 2.6", "wait 14"));

		// The completed level 0 moved play to index 1, back on its first challenge.
		Assert.Equal(1, game.LevelManager.ActiveLevelIndex);
		Assert.Equal(0, game.LevelManager.ActiveChallengeIndex);
		Assert.Equal("Idle", State(game));
		Assert.True(Play.Field<GameObject>(game.UI, "m_popupPerfect").activeSelf);
		Assert.False(Play.Field<GameObject>(game.UI, "m_popupComplete").activeSelf);
		Assert.Equal(1, JCloudData.GetInt("Level"));
		Assert.Equal("1", JCloudData.GetString("Perfect"));
		// The level board gets 2 while the index is 1, one more than the index.
		Assert.Equal(2, PlayGamesPlatform.Instance.Scores["LEADERBOARD_LEVEL_ID"]);
		Assert.Equal(1, PlayGamesPlatform.Instance.Scores["LEADERBOARD_PERFECT_ID"]);
	}

	// A pull that lands each challenge of the infinite level. The boost pad's (4) needs its timing:
	// a fall skips it, since at a score of 0 a fall only picks another challenge.
	static readonly string[] s_infinitePulls = { "2.35", "1.9", "2.5", "2.5", "5" };

	[Fact]
	public void Job04_InfiniteLevelScoresKeepsTheBestAndAFallResetsTheScore()
	{
		// Index 175 is the infinite level here.
		Game game = ReadyAt(175);
		// Stops at the first scoring slide or after five. Each pull is picked by the current
		// challenge index, which must stay below the array's five entries.
		for (int slide = 0; slide < 5 && game.GetCurrentInfiniteScore() == 0; slide++)
		{
			Play.Do("pull " + s_infinitePulls[game.LevelManager.ActiveChallengeIndex], "wait 8");
		}
		Assert.Equal(1, game.GetCurrentInfiniteScore());
		Assert.Equal(1, JCloudData.GetInt("infBest"));
		Assert.Equal(1, PlayGamesPlatform.Instance.Scores["LEADERBOARD_INFINITE_ID"]);

		// A full pull is a fall: the run score drops to 0, but the best and the level stay.
		Play.Do("pull 5", "wait 8");
		Assert.Equal(0, game.GetCurrentInfiniteScore());
		Assert.Equal(1, game.GetBestInfiniteScore());
		Assert.Equal(175, game.LevelManager.ActiveLevelIndex);

		// A start on a normal level (this save sent back to level 3) still knows the best.
		JCloudData.SetInt("Level", 3);
		JCloudData.Save();
		game = Play.Start(Play.Folder);
		Assert.Equal(1, game.GetBestInfiniteScore());
	}

	[Fact]
	public void Job05_FallOnALastChallengeOffersAnAdThatGivesThreeAssists()
	{
		Game game = ReadyAt(8);
		// Challenge 0 is cleared, then a fall on level 8's last challenge opens the ad offer and
		// pauses.
		Play.Do("pull 2.5", "wait 8", "pull 5", "wait 8");
		Assert.True(Play.Field<GameObject>(game.UI, "m_adOfferPanel").activeSelf);
		Assert.True(game.UI.IsPaused());

		float volumeWhileShowing = -1f;
		// Records the master volume at the moment the rewarded ad opens. It must be 0 then and
		// back to 1 once the ad closes.
		IronSourceEvents.onRewardedVideoAdOpenedEvent += () => volumeWhileShowing = MasterAudio.MasterVolumeLevel;
		Play.Do("click WatchAdButton", "wait 3");
		Assert.Equal(0f, volumeWhileShowing);
		Assert.Equal(1f, MasterAudio.MasterVolumeLevel);
		Assert.Equal(3, game.GetAdAssistChances());

		// This fall spends one assist: 3 become 2, and the challenge stays at 1 instead of
		// restarting at 0.
		Play.Do("pull 5", "wait 8");
		Assert.Equal(2, game.GetAdAssistChances());
		Assert.Equal(1, game.LevelManager.ActiveChallengeIndex);
	}

	[Fact]
	public void Job06_HigherCloudLevelIsOfferedAfterASlideAndJumpedTo()
	{
		Game game = Play.Ready();
		// Simulates another device saving level 3. The offer only appears after the next slide
		// ends.
		JCloudData.InjectExternalChange("Level", 3);
		Play.Do("pull 2.5", "wait 8");
		Assert.NotNull(NPBinding.UI.OpenDialogTitle);

		// Answers the dialog with the translated label of the jump choice.
		Play.Do("answer " + LocalizationManager.GetTranslation("iCloud Change"), "wait 2");
		Assert.Equal(3, game.LevelManager.ActiveLevelIndex);
		Assert.Equal("Idle", State(game));
		// The jump is also written back to the cloud save.
		Assert.Contains("\"Level\":3", CloudSave());
	}

	[Fact]
	public void Job07_LevelIsBuiltWithItsObjectsGroupLookAndEditorPreview()
	{
		Game game = ReadyAt(6);
		// Find looks only at direct children, so the built level must sit under a child named
		// exactly Bar.
		Transform bar = game.LevelManager.transform.Find("Bar");
		Assert.NotNull(bar.GetComponentInChildren<EdgeCollider2D>());
		Assert.NotNull(bar.GetComponentInChildren<GoalObject>());
		Assert.NotNull(bar.GetComponentInChildren<TeleporterEntry>());
		Assert.NotNull(bar.GetComponentInChildren<TeleporterExit>());
		Assert.True(bar.GetComponentsInChildren<MeshFilter>().Length > 10);
		// The level group's look tilts the camera by 2 degrees, compared to 3 decimal places.
		Assert.Equal(2f, game.Camera.transform.rotation.eulerAngles.z, 3);
		Assert.Equal(new Color(0.6f, 0.4f, 0.2f), Shader.GetGlobalColor("_Color0"));

		Match preview = Regex.Match(Play.Output("preview 6 0"), @"preview: (\d+) lines");
		// The printed count is also passed as the failure message.
		Assert.True(int.Parse(preview.Groups[1].Value) > 16, preview.Value);
	}

	[Fact]
	public void Job08_IceZoneSwapsTheMaterialNarrowPadsRunAndATeleportLeavesItsGoalsOnce()
	{
		Game game = ReadyAt(1);
		Collider2D glass = game.Milkshake.GetComponent<PolygonCollider2D>();
		string own = glass.sharedMaterial.name;

		// 0.4 s after the pull, the glass is over the ice zone and wears the Ice material.
		Play.Do("pull 2.5", "wait 0.4");
		Assert.Equal("Ice", glass.sharedMaterial.name);

		// At 1 s it has left the zone and got its own material back.
		Play.Do("wait 0.6");
		Assert.Equal(own, glass.sharedMaterial.name);

		// A boost pad too narrow for springs (level 12's, made 0.2 wide) runs its pattern.
		game.LevelManager.m_levels[12].m_challenges[0].m_boosts[0].m_end = 7.2f;
		game.GoToLevel(12);
		// Only the absence of any ERROR line is checked, not the pattern itself.
		Assert.DoesNotContain("ERROR", Play.Output("wait 1"));

		// Teleporting twice while overlapping a goal exits it only once.
		game.GoToLevel(6);
		Play.Do("wait 1");
		Milkshake shake = game.Milkshake;
		// Entered by hand, so the goal count is 1 before the two teleports.
		shake.InGoal(game.LevelManager.GetComponentInChildren<GoalObject>());
		shake.StartTeleport();
		Play.Do("wait 4");
		shake.StartTeleport();
		// Two teleport exits left the count at 0, not -1.
		Assert.Equal(0, Play.Field<int>(shake, "m_inGoal"));
	}

	[Fact]
	public void Job09_MuteSilencesTheGameAndIsKeptForTheNextStart()
	{
		Play.Ready();
		Play.Do("click MenuButton", "click MuteButton");
		Assert.Equal(0f, MasterAudio.MasterVolumeLevel);
		Assert.Equal(0f, MasterAudio.PlaylistMasterVolume);

		// Restart in the folder Ready used, which holds the stored mute.
		Game game = Play.Start(Play.Folder);
		Assert.True(game.Muted);
		Assert.Equal(0f, MasterAudio.MasterVolumeLevel);
	}

	[Fact]
	public void Job10_LanguageButtonSwitchesKeepsAndRelocalisesTheBoard()
	{
		Play.Ready();
		Play.Do("click MenuButton", "click LanguageButton");
		Assert.Equal("French", LocalizationManager.CurrentLanguage);
		Assert.Equal("French", PlayerPrefs.GetString("Language"));
		// Level index 0 is shown as 1 in the new language.
		Assert.Equal("Niveau 1", GameObject.Find("LevelText").GetComponent<Text>().text);
	}

	[Fact]
	public void Job11_DebugKeysJumpTenLevelsAndResetProgress()
	{
		Game game = Play.Ready();
		Play.Do("key K", "wait 1");
		// Key K jumps from 0 to 10 and saves it.
		Assert.Equal(10, game.LevelManager.ActiveLevelIndex);
		Assert.Equal(10, JCloudData.GetInt("Level"));

		Play.Do("key R", "wait 1");
		Assert.Equal(0, game.LevelManager.ActiveLevelIndex);
		Assert.Equal(0, JCloudData.GetInt("Level"));
		// Key R returns to level 0 and records the reset.
		Assert.Equal(1, JCloudData.GetInt("Reset"));
	}

	[Fact]
	public void Job12_EscapeClicksTheBackButtonOfTheOptions()
	{
		Game game = Play.Ready();
		Play.Do("click MenuButton");
		Assert.True(game.UI.IsPaused());

		Play.Do("key Escape");
		// The options panel is gone and the pause that the menu set is lifted.
		Assert.Null(GameObject.Find("OptionsPanel"));
		Assert.False(game.UI.IsPaused());
	}

	[Fact]
	public void Job13_SocialLinkOpensTheAppLinkThenTheBackupAfterASecond()
	{
		Play.Ready();
		string first = Play.Output("click MenuButton", "click SocialButton", "wait 0.5");
		Assert.Contains("OpenURL: fb://page/0", first);
		// At 0.5 s, only the app link has been opened.
		Assert.DoesNotContain("OpenURL: https://www.facebook.com/", first);
		// The web link follows once a further second has passed.
		Assert.Contains("OpenURL: https://www.facebook.com/", Play.Output("wait 1"));
		Assert.Contains("OpenURL: https://www.example.com/more-games", Play.Output("key Escape", "click MoreGamesButton"));
	}

	[Fact]
	public void Job14_AudienceNetworkSettingsReachJavaAndTheHandlerRunsQueuedActions()
	{
		Play.Ready();
		string printed = Printed(() =>
		{
			AdSettings.AddTestDevice("device-1");
			AdSettings.SetUrlPrefix("https://ads.example/");
		});
		// Each setting is printed as the Java static call it makes.
		Assert.Contains("AndroidJavaClass com.facebook.ads.AdSettings.addTestDevice(device-1)", printed);
		Assert.Contains("AndroidJavaClass com.facebook.ads.AdSettings.setUrlPrefix(https://ads.example/)", printed);

		AdHandler handler = new GameObject("AdHandler").AddComponent<AdHandler>();
		int runs = 0;
		handler.executeOnMainThread(() => runs++);
		// Queued, not run at once: it runs only when a frame passes.
		Assert.Equal(0, runs);
		Play.Do("wait 0.1");
		Assert.Equal(1, runs);
	}
}
