/*
 * Wraps the JCloudData key-value store in static calls and reconciles values that change from
 * outside this app. Initialise must run first: it subscribes to external changes and folds two
 * PlayerPrefs keys into the cloud "Level" value, deleting each key after use. An external change
 * is resolved per key. "Level" makes the game jump, "infBest" keeps the higher score, and
 * "Perfect" is merged by the level manager. The result is then saved. Save writes JCloudData and
 * commits the three keys as JSON through CloudAndroid, unless the suppression flag blocks it.
 */
using System.Collections.Generic;
using System.Text;

//Cloud manager wrapper, wraps JCloudData but with lamens method calls.
public class SaveManager
{
    /// <summary>
    /// Set when an external "Level" rise is handled. From then on, each Save without
    /// overrideSupress returns early, until Save(true) clears the flag.
    /// </summary>
    static bool m_supressSave = false;

    public static void Initialise()
    {
        JCloudData.ExternalChanges += JCloudDataDidChangeExternally;

        if (UnityEngine.PlayerPrefs.HasKey("OverrideSave"))
        {
            // This only raises the cloud level. An override at or below the stored value is
            // discarded, but the key is deleted either way.
            if (UnityEngine.PlayerPrefs.GetInt("OverrideSave") > JCloudData.GetInt("Level"))
            {
                JCloudData.SetInt("Level", UnityEngine.PlayerPrefs.GetInt("OverrideSave"));
                Game.Instance.SetMaxLevelVisitedViaOverride(UnityEngine.PlayerPrefs.GetInt("OverrideSave"));
                JCloudData.Save();
            }
            UnityEngine.PlayerPrefs.DeleteKey("OverrideSave");
        }

        if (UnityEngine.PlayerPrefs.HasKey("Level_b3"))
        {
            // Unlike the override, this is copied unconditionally, even when it is lower than the
            // cloud value.
            JCloudData.SetInt("Level", UnityEngine.PlayerPrefs.GetInt("Level_b3"));
            UnityEngine.PlayerPrefs.DeleteKey("Level_b3");
            JCloudData.Save();
        }
    }

    public static bool HasKey(string name)
    {
        return JCloudData.HasKey(name);
    }

    public static void JCloudDataDidChangeExternally(JCloudDataExternalChange change)
    {
        UnityEngine.Debug.Log("JCloud!");
        IEnumerator<JCloudKeyValueChange> enumerator = change.ChangedKeyValues.GetEnumerator();
        while (enumerator.MoveNext())
        {

            switch (enumerator.Current.Key)
            {
                case "Level": //Level - Get the players further through the game
                    {
                        // A removed or lower incoming level is undone: the old value is written
                        // back and the game jumps to it.
                        if (enumerator.Current.NewValue == null || (enumerator.Current.OldValue != null && (int)enumerator.Current.NewValue < (int)enumerator.Current.OldValue))
                        {
                            UnityEngine.Debug.Log("LevelA: " + (int)enumerator.Current.OldValue);
                            JCloudData.SetInt("Level", (int)enumerator.Current.OldValue);
                            Game.Instance.DoJump((int)enumerator.Current.OldValue);
                        }
                        else if (enumerator.Current.NewValue != null && enumerator.Current.OldValue != null && (int)enumerator.Current.NewValue > (int)enumerator.Current.OldValue)
                        {
                            UnityEngine.Debug.Log("LevelB: " + (int)enumerator.Current.OldValue + ", " + enumerator.Current.NewValue);
                            JCloudData.SetInt("Level", (int)enumerator.Current.OldValue);
                            Game.Instance.DoJump((int)enumerator.Current.NewValue);
                            m_supressSave = true;
                        }
                        else if (enumerator.Current.OldValue == null)
                        {
                            UnityEngine.Debug.Log("LevelC: " + enumerator.Current.NewValue);
                            JCloudData.SetInt("Level", (int)enumerator.Current.NewValue);
                            Game.Instance.DoJump((int)enumerator.Current.NewValue);
                        }
                        break;
                    }
                case "infBest": //High Score of Inf Mode - Get the Highest one
                    {
                        // A removed or lower best keeps the old one. Otherwise, including an equal
                        // value, the incoming best is stored and handed to the game.
                        if (enumerator.Current.NewValue == null || (enumerator.Current.OldValue != null && (int)enumerator.Current.NewValue < (int)enumerator.Current.OldValue))
                        {
                            JCloudData.SetInt("infBest", (int)enumerator.Current.OldValue);
                        }
                        else
                        {
                            JCloudData.SetInt("infBest", (int)enumerator.Current.NewValue);
                            Game.Instance.SetBestInfiniteScore((int)enumerator.Current.NewValue);
                        }
                        break;
                    }
                case "Perfect": //Perfects - Work out by split and then merge
                    {
                        // Whether or not an old string exists, any incoming string is merged with
                        // the local record. If it was removed, the old string is merged instead,
                        // and the merged result is written back.
                        if ((string)enumerator.Current.NewValue != null)
                        {
                            if ((string)enumerator.Current.OldValue != null)
                            {
                                string mergedPerfects = Game.Instance.LevelManager.MergePerfects((string)enumerator.Current.NewValue);
                                JCloudData.SetString("Perfect", mergedPerfects);
                            }
                            else
                            {
                                string mergedPerfects = Game.Instance.LevelManager.MergePerfects((string)enumerator.Current.NewValue);
                                JCloudData.SetString("Perfect", mergedPerfects);
                            }
                        }
                        else
                        {
                            string mergedPerfects = Game.Instance.LevelManager.MergePerfects((string)enumerator.Current.OldValue);
                            JCloudData.SetString("Perfect", mergedPerfects);
                        }
                        break;
                    }
                default: //Do not care
                    {
                        break;
                    }
            }
        }

        // Saved once, after every changed key in the batch has been handled.
        JCloudData.Save();
    }

    public static int GetInt(string name)
    {
        return JCloudData.GetInt(name);
    }

    public static void SetInt(string name, int value)
    {
        UnityEngine.Debug.Log("Setting " + name + " to " + value);
        JCloudData.SetInt(name, value);
    }

    public static string GetString(string name)
    {
        return JCloudData.GetString(name);
    }

    public static void SetString(string name, string value)
    {
        JCloudData.SetString(name, value);
    }

    public static void Save(bool overrideSupress = false)
    {
        // Returns without clearing the flag, so only a forced Save ends the suppression.
        if (m_supressSave && !overrideSupress)
        {
            return;
        }
        m_supressSave = false;

        JCloudData.Save();

        //json file
        JSONObject jsonObj = new JSONObject ();
        // The values are read back after the JCloudData save, so the JSON matches what was just
        // stored.
        jsonObj.AddField ("Level", GetInt ("Level"));
        jsonObj.AddField ("infBest", GetInt ("infBest"));
        jsonObj.AddField ("Perfect", GetString ("Perfect"));

        //commit
        CloudAndroid.CommitSaveToCloud ("Game", System.Text.Encoding.ASCII.GetBytes (jsonObj.ToString ()), null);
    }
}
