/*
 * Each test starts the game through Play and drives its managers directly: perfect-level strings,
 * pattern sections and boost heights, ad suggestion, the saved level at start-up, cloud merges,
 * the milkshake launch and its material stack, language switching, and edge and triangulator
 * geometry. SaveManager, PlayerPrefs, Application and IronSource are static, so a test sets and
 * restores their values inside itself. Play.Start(folder) starts again on a folder that was
 * already written, which is how the start-up rules are reached. Logged, Saves, Section and
 * HeightAt are small helpers that turn log lines, out parameters and frame timing into values the
 * tests can assert on.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules and branches the jobs rest on, each group through the game objects of a started scene
/// (geometry and the triangulator as plain objects).
/// </summary>
public class RuleTests
{
	[Fact]
	public void PerfectLevelsMergeCountAndMarkOnlyAnUnbrokenRun()
	{
		Game game = Play.Ready();
		LevelManager levels = game.LevelManager;

		// The asserted strings read as a per-position OR: "0010" over "10" gives "1010", and a
		// shorter "1" only touches position 0.
		Assert.Equal("10", levels.MergePerfects("10"));
		Assert.Equal("1010", levels.MergePerfects("0010"));
		Assert.Equal("1010", levels.MergePerfects("1"));
		// Two '1' characters in "1010".
		Assert.Equal(2, levels.GetPerfectCount());

		// A fall on challenge 0 keeps the run perfect; one on a later challenge breaks it.
		game.GoToLevel(5);
		levels.NotPerfectLevel();
		Assert.True(levels.IsCurrentLevelPerfect());
		levels.NextLevel();
		levels.NotPerfectLevel();
		Assert.False(levels.IsCurrentLevelPerfect());
		// The run was broken on challenge 1, so completing the level leaves the string as it was.
		levels.TestForPerfectLevel();
		Assert.Equal("1010", levels.GetPerfectStringForiCloud());

		// Restarting the level starts a new run; completing it pads the string up to the level.
		levels.RestartLevel();
		Assert.True(levels.IsCurrentLevelPerfect());
		levels.TestForPerfectLevel();
		// Level index 5 lies past the end of "1010", so the string is padded with '0' to "10100"
		// and a '1' is set at index 5.
		Assert.Equal("101001", levels.GetPerfectStringForiCloud());
		Assert.Equal("101001", SaveManager.GetString("Perfect"));
		Assert.Equal(3, levels.GetPerfectCount());
	}

	[Fact]
	public void PatternSectionsWrapAndBoostHeightFollowsTheLetters()
	{
		Game game = Play.Ready();
		LevelManager levels = game.LevelManager;

		// In "BBRB", index 0 belongs to a 'B' run that wraps from index 3, so the run starts at 3
		// and is 3 long (3, 0, 1).
		Assert.Equal((3, 3), Section(levels, "BBRB", 0));
		// Index 3 is in the run 2, 3, which wraps onto index 0, so it has length 3.
		Assert.Equal((2, 3), Section(levels, "BRBB", 3));
		Assert.Equal((1, 2), Section(levels, "WBBH", 2));
		// The trailing 'H' is a different letter, so 'W' at index 0 stands alone.
		Assert.Equal((0, 1), Section(levels, "WBBH", 0));

		// Level 4's pad (height 0.5, m_boostHeight 2: full height 1), with a 'B' run crossing the
		// end of the pattern. Each letter lasts 0.25 s: one period is 1.75 s.
		game.GoToLevel(4);
		// Seven letters at 0.25 s give the 1.75 s period that HeightAt counts in frames.
		levels.ActiveLevel.m_challenges[0].m_boosts[0].m_pattern.m_pattern = "BHHRRWB";
		// At 0.1 s the wrapped 'B' run (index 6 then 0) has lasted 0.35 of its 0.5 s, and 0.35 /
		// 0.5 = 0.7, so a 'B' run rises linearly.
		Assert.Equal(0.7f, HeightAt(levels, 0.1f), 3);
		Assert.Equal(1f, HeightAt(levels, 0.5f), 3);
		// At 0.8 s the 'R' run (0.75 to 1.25 s) is 0.05 s in, and 1 - 0.05 / 0.5 = 0.9, so an 'R'
		// run falls linearly.
		Assert.Equal(0.9f, HeightAt(levels, 0.8f), 3);
		Assert.Equal(0f, HeightAt(levels, 1.4f), 3);
		// The 'B' at index 6 began at 1.5 s: 0.1 / 0.5 = 0.2.
		Assert.Equal(0.2f, HeightAt(levels, 1.6f), 3);
	}

	static (int, int) Section(LevelManager levels, string pattern, int index)
	{
		int start;
		int length = levels.GetPatternSectionLength(pattern, index, out start);
		return (start, length);
	}

	/// <summary>Runs frames until real time is at that point of the 1.75 s period.</summary>
	static float HeightAt(LevelManager levels, float phase)
	{
		// Frames are counted at 60 per second, so one 1.75 s period is 105 frames. For example,
		// phase 0.8 gives frame 48.
		int frame = (int) Math.Round(phase * 60f);
		// This loop steps the engine until the frame count lands on that frame of a period, so the
		// wait can be up to 104 frames.
		while (Time.frameCount % 105 != frame)
		{
			EngineLoop.Frame();
		}
		return levels.GetBoostGroupHeight(0);
	}

	[Fact]
	public void AdIsSuggestedOnlyWhenEveryConditionHolds()
	{
		Game game = Play.Ready();
		LevelManager levels = game.LevelManager;
		AdController ads = game.AdController;

		// Level 6 (the first with ads) made three challenges long; on the middle one the points decide.
		List<LevelChallenge> challenges = levels.m_levels[5].m_challenges;
		// This inserts a second reference to challenge 0, so the level has three challenges and
		// NextLevel lands on the middle one.
		challenges.Insert(1, challenges[0]);
		game.GoToLevel(5);
		levels.NextLevel();
		Assert.False(ads.SuggestAd());
		ads.AddFail();
		// One fail on the middle challenge adds 2 points. The comment further down splits this as
		// 1 + 1 for challenge 1.
		Assert.Equal(2f, Play.Field<float>(ads, "m_currentPoints"));
		ads.AddSlide();
		Assert.Equal(4f, Play.Field<float>(ads, "m_currentPoints"));
		ads.HalvePoints();
		Assert.Equal(2f, Play.Field<float>(ads, "m_currentPoints"));
		ads.SubtractPoints();
		Assert.Equal(0f, Play.Field<float>(ads, "m_currentPoints"));
		// From 0 points, 14 more fails give 28 points if each adds the 2 seen above, and that is
		// not enough; the fifteenth fail makes 30.
		for (int fail = 0; fail < 14; fail++)
		{
			ads.AddFail();
		}
		Assert.False(ads.SuggestAd());
		ads.AddFail();
		Assert.True(ads.SuggestAd());

		// Each of the next blocks breaks one condition at a time and then restores it, so the
		// other conditions still hold: ad-assist chances, no network, no ads available.
		game.GiveAdAssistChances(3);
		Assert.False(ads.SuggestAd());
		game.ClearAdAssistChances();
		Application.internetReachability = NetworkReachability.NotReachable;
		Assert.False(ads.SuggestAd());
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		IronSource.AdsAvailable = false;
		Assert.False(ads.SuggestAd());
		IronSource.AdsAvailable = true;

		// Challenge 0 of level 6 and a challenge of level 5 (before ads) both refuse, whatever the
		// points.
		game.GoToLevel(5);
		Assert.False(ads.SuggestAd());
		game.GoToLevel(4);
		levels.NextLevel();
		Assert.False(ads.SuggestAd());

		// The last challenge suggests whatever the points.
		ads.DebugResetNewLevel();
		game.GoToLevel(6);
		levels.NextLevel();
		Assert.True(ads.SuggestAd());
		ads.AddFail();
		Assert.Equal(4f, Play.Field<float>(ads, "m_currentPoints")); // 1 + 1 for challenge 1, + 2 as the last one

		// The infinite level asks only for a score above 2.
		game.GoToLevel(175);
		game.AddInfiniteScore();
		game.AddInfiniteScore();
		Assert.False(ads.SuggestAd());
		game.AddInfiniteScore();
		Assert.True(ads.SuggestAd());
	}

	[Fact]
	public void SavedLevelIsRaisedByOverrideAndReplacedByLevelB3()
	{
		Play.Start();
		string folder = Play.Folder;
		SaveManager.SetInt("Level", 6);
		SaveManager.Save(true);

		PlayerPrefs.SetInt("OverrideSave", 3);
		Game game = Play.Start(folder);
		// An override of 3 is below the saved 6, so it is ignored but its key is still deleted.
		Assert.Equal(6, game.LevelManager.ActiveLevelIndex);
		Assert.False(PlayerPrefs.HasKey("OverrideSave"));

		PlayerPrefs.SetInt("OverrideSave", 9);
		game = Play.Start(folder);
		Assert.Equal(9, game.LevelManager.ActiveLevelIndex);
		Assert.Equal(9, SaveManager.GetInt("Level"));

		PlayerPrefs.SetInt("OverrideSave", 12);
		// Level_b3 wins even though the override of 12 is higher; afterwards both keys are removed
		// and the stored level becomes 2.
		PlayerPrefs.SetInt("Level_b3", 2);
		game = Play.Start(folder);
		Assert.Equal(2, game.LevelManager.ActiveLevelIndex);
		Assert.Equal(2, SaveManager.GetInt("Level"));
		Assert.False(PlayerPrefs.HasKey("OverrideSave") || PlayerPrefs.HasKey("Level_b3"));
	}

	[Fact]
	public void CloudChangesMergeAndAHigherLevelSuppressesTheNextSave()
	{
		Game game = Play.Ready();
		// A fresh game has no stored level, so the first cloud value is taken as it is and a jump
		// to it is scheduled.
		Assert.False(SaveManager.HasKey("Level"));

		JCloudData.InjectExternalChange("Level", 7);
		Assert.Equal(7, SaveManager.GetInt("Level"));
		Assert.Equal(7, Play.Field<int>(game, "m_levelToJumpTo"));
		Assert.True(Play.Field<bool>(game, "m_needsJump"));

		// Higher: the store keeps the old level until the player accepts, and the next save is skipped.
		JCloudData.InjectExternalChange("Level", 12);
		Assert.Equal(7, SaveManager.GetInt("Level"));
		Assert.Equal(12, Play.Field<int>(game, "m_levelToJumpTo"));
		// After the higher cloud level, the first plain save writes nothing, a save with
		// overrideSupress writes once, and the plain save after that writes again.
		Assert.Equal(new[] { 0, 1, 1 }, new[] { Saves(false), Saves(true), Saves(false) });

		// Lower or removed: the old level is restored (and jumped back to).
		JCloudData.InjectExternalChange("Level", 3);
		Assert.Equal(7, SaveManager.GetInt("Level"));
		Assert.Equal(7, Play.Field<int>(game, "m_levelToJumpTo"));
		JCloudData.InjectExternalChange("Level", null);
		Assert.Equal(7, SaveManager.GetInt("Level"));

		// infBest keeps the larger value: 3 does not lower 5, and null removes nothing.
		JCloudData.InjectExternalChange("infBest", 5);
		Assert.Equal(5, game.GetBestInfiniteScore());
		JCloudData.InjectExternalChange("infBest", 3);
		Assert.Equal(5, SaveManager.GetInt("infBest"));
		Assert.Equal(5, game.GetBestInfiniteScore());
		JCloudData.InjectExternalChange("infBest", null);
		Assert.Equal(5, SaveManager.GetInt("infBest"));

		game.LevelManager.MergePerfects("1");
		// Local "1" ORed with "0001" gives "1001"; then "01" sets position 1, giving "1101".
		JCloudData.InjectExternalChange("Perfect", "0001");
		Assert.Equal("1001", SaveManager.GetString("Perfect"));
		JCloudData.InjectExternalChange("Perfect", "01");
		Assert.Equal("1101", game.LevelManager.GetPerfectStringForiCloud());
		JCloudData.InjectExternalChange("Perfect", null);
		Assert.Equal("1101", SaveManager.GetString("Perfect"));
	}

	/// <summary>How many times the store was written by one SaveManager.Save.</summary>
	static int Saves(bool overrideSupress)
	{
		// The count comes from log lines, so only saves that log "JCloud: saved" are counted.
		return Logged(() => SaveManager.Save(overrideSupress)).FindAll(line => line.StartsWith("JCloud: saved")).Count;
	}

	static List<string> Logged(Action action)
	{
		List<string> lines = new List<string>();
		// Errors get an "error: " prefix so tests can tell them apart from plain messages.
		Application.LogCallback collect = (condition, stackTrace, type) => lines.Add((type == LogType.Error ? "error: " : string.Empty) + condition);
		Application.logMessageReceived += collect;
		try
		{
			action();
		}
		finally
		{
			// The handler is removed in finally, so an action that throws does not leave it
			// collecting later logs.
			Application.logMessageReceived -= collect;
		}
		return lines;
	}

	[Fact]
	public void ShakeTakesOneLaunchOnlyAfterSettlingAndMaterialsFallBack()
	{
		Game game = Play.Ready();
		Milkshake shake = game.Milkshake;
		int launches = 0;
		shake.m_onStartSliding.AddListener(() => launches++);

		shake.AddForce(0f);
		shake.ResetMilkshake();
		// A force right after ResetMilkshake does not launch; after 0.1 s two forces still launch
		// only once.
		shake.AddForce(500f);
		Assert.Equal(0, launches);
		Play.Do("wait 0.1");
		shake.AddForce(500f);
		shake.AddForce(500f);
		Assert.Equal(1, launches);
		Play.Do("wait 0.05");
		Assert.True(shake.GetComponent<Rigidbody2D>().velocity.x > 1f);

		Collider2D collider = shake.GetComponent<Collider2D>();
		PhysicsMaterial2D glass = collider.sharedMaterial;
		PhysicsMaterial2D ice = new PhysicsMaterial2D("Ice"), mud = new PhysicsMaterial2D("Mud");
		int iceIndex = shake.AddPhysicsMaterial(ice);
		int mudIndex = shake.AddPhysicsMaterial(mud);
		// The material in use is the most recently added one that is still present; removing the
		// last of them restores the collider's original material.
		shake.RemovePhysicsMaterial(mudIndex);
		Assert.Same(ice, collider.sharedMaterial);
		mudIndex = shake.AddPhysicsMaterial(mud);
		shake.RemovePhysicsMaterial(iceIndex);
		Assert.Same(mud, collider.sharedMaterial);
		shake.RemovePhysicsMaterial(mudIndex);
		Assert.Same(glass, collider.sharedMaterial);
	}

	[Fact]
	public void UnknownLanguageLogsAnErrorAndChangesNothing()
	{
		Game game = Play.Ready();
		int changes = 0;
		game.OnLanguageChange += () => changes++;

		// An unknown name logs an error, leaves the language English, writes no "Language" key and
		// raises no change event; only the French switch counts.
		List<string> log = Logged(() => game.SetLanguage("Klingon"));
		Assert.Contains("error: Unable to find language: Klingon", log);
		Assert.Equal("English", LocalizationManager.CurrentLanguage);
		Assert.False(PlayerPrefs.HasKey("Language"));

		log = Logged(() => game.SetLanguage("French"));
		Assert.DoesNotContain(log, line => line.StartsWith("error: "));
		Assert.Equal("French", LocalizationManager.CurrentLanguage);
		Assert.Equal("French", PlayerPrefs.GetString("Language"));
		Assert.Equal(1, changes);
	}

	[Fact]
	public void EdgesIntersectAsLinesAndIslandsKeepTheirRows()
	{
		Edge slope = new Edge { a = new Vector2(0f, 0f), b = new Vector2(2f, 1f) };
		// Points lie on the infinite line, not just the segment: x = 4 on y = x / 2 gives (4, 2).
		Assert.Equal(new Vector2(4f, 2f), slope.LineIntersectionPoint(4f));
		Assert.Equal(new Vector2(-2f, -1f), slope.LineIntersectionPointY(-1f));
		Edge vertical = new Edge { a = new Vector2(3f, 1f), b = new Vector2(3f, 5f) };
		// For a vertical edge the x is taken as given and the y comes from a; a flat edge keeps
		// a's x instead.
		Assert.Equal(new Vector2(7f, 1f), vertical.LineIntersectionPoint(7f));
		Assert.Equal(new Vector2(3f, 1.5f), slope.LineIntersectionPoint(vertical));
		Edge flat = new Edge { a = new Vector2(1f, 2f), b = new Vector2(5f, 2f) };
		Assert.Equal(new Vector2(1f, 9f), flat.LineIntersectionPointY(9f));
		Assert.Equal(new Vector2(4f, 2f), slope.LineIntersectionPoint(flat));
		Edge parallel = new Edge { a = new Vector2(6f, 0f), b = new Vector2(8f, 1f) };
		Assert.Equal(new Vector2(6f, 3f), slope.LineIntersectionPoint(parallel));

		Island island = new Island();
		island.m_topPoints.AddRange(new[] { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(2f, 2f) });
		island.m_bottomPoints.AddRange(new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(2f, -1f) });
		// The top points come in order, then the bottom points reversed, tracing one closed
		// outline.
		Assert.Equal(new[] { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(2f, 2f), new Vector2(2f, -1f), new Vector2(1f, 0f), new Vector2(0f, 0f) }, island.GetFullPoints());

		// An x before the first point or past the last one is clamped to the first or last edge.
		Assert.Equal(new Vector2(0f, 1f), island.GetMatchingTopX(-5f).a);
		Assert.Equal(new Vector2(1f, 1f), island.GetMatchingTopX(1.5f).a);
		Assert.Equal(new Vector2(1f, 0f), island.GetMatchingBottomX(9.5f).a);
		Edge bottom = island.GetMatchingBottomX(0.5f);
		// Vector2 is a value type, so changing the returned edge's point leaves m_bottomPoints
		// unchanged.
		bottom.a.y += 3f;
		Assert.Equal(new Vector2(0f, 0f), island.m_bottomPoints[0]);
	}

	[Fact]
	public void TriangulatorCoversAConcaveOutlineInEitherWinding()
	{
		// A U shape: 8 corners, area 6 x 4 less the 2 x 2 notch.
		Vector2[] outline = { new Vector2(0f, 0f), new Vector2(6f, 0f), new Vector2(6f, 4f), new Vector2(4f, 4f),
			new Vector2(4f, 2f), new Vector2(2f, 2f), new Vector2(2f, 4f), new Vector2(0f, 4f) };
		Vector2[] reversed = (Vector2[]) outline.Clone();
		Array.Reverse(reversed);

		foreach (Vector2[] points in new[] { outline, reversed })
		{
			Mesh mesh = new Triangulator(points).ToMesh(Color.white, null, null, false, null);
			int[] triangles = mesh.triangles;
			Vector3[] vertices = mesh.vertices;
			// Eight corners give 8 - 2 = 6 triangles, which is 18 indices.
			Assert.Equal(3 * (points.Length - 2), triangles.Length);
			float area = 0f;
			for (int index = 0; index < triangles.Length; index += 3)
			{
				Vector3 a = vertices[triangles[index]], b = vertices[triangles[index + 1]], c = vertices[triangles[index + 2]];
				// This is the 2D cross product; a negative value means the triangle is clockwise
				// in y-up space, and this must hold for both input windings.
				float cross = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
				Assert.True(cross < 0f, "clockwise");
				area -= cross / 2f;
			}
			// The area is 6 * 4 - 2 * 2 = 20; the summed areas must match, so no part is left
			// uncovered and none is covered twice.
			Assert.Equal(20f, area, 4);
		}
	}
}
