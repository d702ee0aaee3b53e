using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using GooglePlayGames;

/// <summary>
/// Android cloud save through the Play Games saved games. SaveManager.Save commits its JSON (Level,
/// infBest, Perfect); loading reads it back and merges it as external changes of those keys, old =
/// the local value, new = the cloud value. Nothing happens unless the player is signed in.
/// </summary>
public static class CloudAndroid
{
	public static void CommitSaveToCloud(string name, byte[] data, Action<bool> callback)
	{
		if (!Social.localUser.authenticated)
		{
			if (callback != null) callback(false);
			return;
		}

		PlayGamesPlatform.Instance.SavedGame.Write(name, data, callback);
	}

	public static void LoadFromCloud(string name)
	{
		if (!Social.localUser.authenticated)
		{
			return;
		}

		PlayGamesPlatform.Instance.SavedGame.Read(name, (bool success, byte[] data) =>
		{
			if (!success || data == null || data.Length == 0)
			{
				return;
			}

			JSONObject json;
			try
			{
				json = new JSONObject(Encoding.ASCII.GetString(data));
			}
			catch (FormatException)
			{
				Debug.LogError("Cloud save " + name + " is not valid JSON");
				return;
			}

			List<JCloudKeyValueChange> changes = new List<JCloudKeyValueChange>();
			AddChange(changes, json, "Level", true);
			AddChange(changes, json, "infBest", true);
			AddChange(changes, json, "Perfect", false);

			if (changes.Count > 0)
			{
				SaveManager.JCloudDataDidChangeExternally(new JCloudDataExternalChange(changes));
			}
		});
	}

	/// <summary>
	/// Adds the change of one key that the cloud save holds; a key missing there is left alone.
	/// </summary>
	private static void AddChange(List<JCloudKeyValueChange> changes, JSONObject json, string key, bool isInt)
	{
		JSONObject field = json.GetField(key);
		if (field == null || field.IsNull)
		{
			return;
		}

		object oldValue = null;
		if (SaveManager.HasKey(key))
		{
			oldValue = isInt ? (object)SaveManager.GetInt(key) : SaveManager.GetString(key);
		}

		changes.Add(new JCloudKeyValueChange(key, oldValue, isInt ? (object)field.i : field.str));
	}
}
