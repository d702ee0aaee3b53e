using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, each time in a fresh temporary data folder, and drives it
/// with the example's typed commands.
/// </summary>
static class Play
{
	public static string Folder;

	public static Game Start(string folder = null)
	{
		Folder = folder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		return Program.Start(Folder);
	}

	/// <summary>A fresh game past the splash and the first-play tutorial, idle on the bar.</summary>
	public static Game Ready(string folder = null)
	{
		Game game = Start(folder);
		Do("wait 8");
		return game;
	}

	public static void Do(params string[] lines)
	{
		foreach (string line in lines)
		{
			Program.Run(line);
		}
	}

	/// <summary>Runs the commands and returns what they printed.</summary>
	public static string Output(params string[] lines)
	{
		TextWriter console = Console.Out;
		StringWriter writer = new StringWriter();
		Console.SetOut(writer);
		try
		{
			Do(lines);
		}
		finally
		{
			Console.SetOut(console);
		}
		return writer.ToString();
	}

	public static T Field<T>(object target, string name)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null)
			{
				return (T) field.GetValue(target);
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}

	public static object Call(object target, string name, params object[] arguments)
	{
		return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, arguments);
	}
}
