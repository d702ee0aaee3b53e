using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

/// <summary>
/// The start: does what the Unity player would do. Builds the scene in a data folder (progress
/// carries over between runs), then runs frames on typed commands from standard input, one per
/// line, printing a status line after each.
/// </summary>
public static class Program
{
	static Game s_game;

	public static int Main(string[] args)
	{
		string folder = args.Length > 0 ? args[0] : "data";
		EngineLoop.Reset(Path.GetFullPath(folder));
		s_game = Scene.Build();
		s_watched = Watched();
		Console.WriteLine(Status());

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line);
			if (line == "quit")
			{
				break;
			}
			try
			{
				Run(line);
			}
			catch (Exception exception)
			{
				Console.WriteLine("error: " + (exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception));
			}
			Console.WriteLine(Status());
		}
		PlayerPrefs.Save();
		return 0;
	}

	/// <summary>
	/// A fresh world in that data folder, with the scene built and Game awake.
	/// </summary>
	public static Game Start(string folder)
	{
		EngineLoop.Reset(Path.GetFullPath(folder));
		s_game = Scene.Build();
		return s_game;
	}

	/// <summary>
	/// Runs one typed command (see README).
	/// </summary>
	public static void Run(string line)
	{
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
		switch (command)
		{
			case "wait":
				for (int frame = (int) Math.Ceiling(Number(argument) * 60f - 1e-4f); frame > 0; frame--)
				{
					Frame();
				}
				break;
			case "pull":
				Drag(-Number(argument));
				break;
			case "drag":
				Drag(Number(argument));
				break;
			case "tap":
				Input.SetMouse(true, Middle);
				Frame();
				Input.SetMouse(false, Middle);
				Frame();
				break;
			case "key":
				Input.PressKey((KeyCode) Enum.Parse(typeof(KeyCode), argument, true));
				Frame();
				break;
			case "click":
				Click(argument);
				break;
			case "answer":
				if (!NPBinding.UI.Answer(argument))
				{
					Console.WriteLine("answer: no open dialog with a button \"" + argument + "\"");
				}
				break;
			case "preview":
				string[] parts = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Preview(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture));
				break;
			default:
				Console.WriteLine("unknown command: " + command + " (wait, pull, drag, tap, key, click, answer, preview, quit)");
				break;
		}
	}

	static string s_watched = string.Empty;

	/// <summary>Runs one frame and prints a line when the game's state or pause changes.</summary>
	static void Frame()
	{
		EngineLoop.Frame();
		string watched = Watched();
		if (watched != s_watched)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "~ {0:F2}s {1} | shake {2}", Time.time, watched, Position()));
			s_watched = watched;
		}
	}

	static string Watched()
	{
		object state = typeof(Game).GetField("m_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s_game);
		return state + (s_game.UI != null && s_game.UI.IsPaused() ? ", paused" : string.Empty);
	}

	static Vector3 Middle
	{
		get { return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f); }
	}

	static float Number(string text)
	{
		return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Presses at the middle of the screen, moves the touch by `units` world units (negative = to
	/// the left) over a third of a second, holds it there for a while, then releases. The pixel
	/// offset is recomputed each frame from the main camera's current size, because the camera
	/// zooms out while the player pulls.
	/// </summary>
	static void Drag(float units)
	{
		const int moveFrames = 20;
		const int holdFrames = 40;
		Vector3 position = Middle;
		Input.SetMouse(true, position);
		Frame();
		for (int frame = 1; frame <= moveFrames + holdFrames; frame++)
		{
			float offset = units * Mathf.Min(1f, frame / (float) moveFrames);
			position = Middle + new Vector3(offset * Screen.height / (2f * s_game.Camera.orthographicSize), 0f, 0f);
			Input.SetMouse(true, position);
			Frame();
		}
		Input.SetMouse(false, position);
		Frame();
	}

	static void Click(string name)
	{
		foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			GameObject gameObject = (GameObject) found;
			Button button = gameObject.name == name ? gameObject.GetComponent<Button>() : null;
			if (button != null)
			{
				button.onClick.Invoke();
				return;
			}
		}
		Console.WriteLine("click: no active button named \"" + name + "\"");
	}

	/// <summary>
	/// What the Unity editor does for a selected LevelManager: EditorBridge picks the level and
	/// challenge, then every component's OnDrawGizmosSelected draws.
	/// </summary>
	static void Preview(int level, int challenge)
	{
		LevelManager manager = s_game.LevelManager;
		manager.EditorBridge(level, challenge);
		Gizmos.LinesDrawn = 0;
		Gizmos.SpheresDrawn = 0;
		foreach (MonoBehaviour behaviour in manager.GetComponents<MonoBehaviour>())
		{
			MethodInfo method = behaviour.GetType().GetMethod("OnDrawGizmosSelected", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
			{
				method.Invoke(behaviour, null);
			}
		}
		Console.WriteLine("preview: " + Gizmos.LinesDrawn + " lines, " + Gizmos.SpheresDrawn + " spheres");
	}

	static string Position()
	{
		Milkshake shake = s_game.Milkshake;
		return shake == null ? "none" : string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", shake.transform.position.x, shake.transform.position.y);
	}

	public static string Status()
	{
		LevelManager manager = s_game.LevelManager;
		return string.Format(CultureInfo.InvariantCulture,
			"status: time {0:F2} | level {1} challenge {2} | infinite {3} best {4} | assists {5} | shake {6} | {7}",
			Time.time, manager.ActiveLevelIndex, manager.ActiveChallengeIndex, s_game.GetCurrentInfiniteScore(),
			s_game.GetBestInfiniteScore(), s_game.GetAdAssistChances(), Position(), Watched());
	}
}
