// Stand-in for the Google Play Games plug-in (not available here): a local platform. Activate makes it
// Social's platform; Authenticate signs in the local player "Player" (stand-in-only RefuseSignIn: the player
// declines); ReportScore/ReportProgress keep the best value per id while signed in; the saved-game client
// keeps named byte blobs in files under Application.persistentDataPath/cloud. Everything calls back at once.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool RefuseSignIn = false;

        static readonly PlayGamesPlatform s_instance = new PlayGamesPlatform();
        readonly LocalUser m_user = new LocalUser();
        readonly Dictionary<string, long> m_scores = new Dictionary<string, long>();
        readonly Dictionary<string, double> m_achievements = new Dictionary<string, double>();
        PlayGamesClientConfiguration m_config;

        static PlayGamesPlatform()
        {
            EngineLoop.OnReset += () =>
            {
                RefuseSignIn = false;
                s_instance.m_user.authenticated = false;
                s_instance.m_scores.Clear();
                s_instance.m_achievements.Clear();
                s_instance.m_config = default(PlayGamesClientConfiguration);
            };
        }

        PlayGamesPlatform()
        {
            SavedGame = new SavedGameClient(this);
        }

        public static PlayGamesPlatform Instance { get { return s_instance; } }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            s_instance.m_config = configuration;
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = s_instance;
            Debug.Log("PlayGames: activated");
            return s_instance;
        }

        public ILocalUser localUser { get { return m_user; } }

        /// <summary>Stand-in-only: best score per leaderboard id and progress per achievement id.</summary>
        public IReadOnlyDictionary<string, long> Scores { get { return m_scores; } }
        public IReadOnlyDictionary<string, double> Achievements { get { return m_achievements; } }

        public SavedGameClient SavedGame { get; private set; }

        internal bool SavedGamesEnabled { get { return m_config.SavedGamesEnabled; } }

        public void Authenticate(Action<bool> callback)
        {
            if (m_user.authenticated)
            {
            }
            else if (RefuseSignIn)
            {
                Debug.Log("PlayGames: sign-in refused");
            }
            else
            {
                m_user.authenticated = true;
                Debug.Log("PlayGames: signed in as " + m_user.userName);
            }
            if (callback != null) callback(m_user.authenticated);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Report(m_scores, board, score, "score on " + board, callback);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Report(m_achievements, achievementID, progress, "achievement " + achievementID, callback);
        }

        void Report<T>(Dictionary<string, T> best, string id, T value, string what, Action<bool> callback) where T : IComparable<T>
        {
            T old;
            if (m_user.authenticated && (!best.TryGetValue(id, out old) || value.CompareTo(old) > 0)) best[id] = value;
            Debug.Log("PlayGames: " + what + " " + value + (m_user.authenticated ? " (best " + best[id] + ")" : " not reported: not signed in"));
            if (callback != null) callback(m_user.authenticated);
        }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
            public string userName { get { return authenticated ? "Player" : ""; } }
        }
    }

    /// <summary>
    /// Saved games of the signed-in player: named byte blobs, one file each (persistentDataPath/cloud/NAME.bin).
    /// Needs a signed-in player and a configuration with EnableSavedGames, else it calls back false.
    /// </summary>
    public class SavedGameClient
    {
        readonly PlayGamesPlatform m_platform;

        internal SavedGameClient(PlayGamesPlatform platform)
        {
            m_platform = platform;
        }

        /// <summary>Replaces the saved game NAME with data; callback(true) when written.</summary>
        public void Write(string name, byte[] data, Action<bool> callback)
        {
            string path = PathFor(name, "written");
            if (path != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data ?? new byte[0]);
                Debug.Log("PlayGames: saved game " + name + " written (" + (data == null ? 0 : data.Length) + " bytes)");
            }
            if (callback != null) callback(path != null);
        }

        /// <summary>Reads the saved game NAME: callback(true, bytes), an empty array when there is none yet;
        /// callback(false, null) when not available.</summary>
        public void Read(string name, Action<bool, byte[]> callback)
        {
            string path = PathFor(name, "read");
            byte[] data = null;
            if (path != null)
            {
                data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                Debug.Log("PlayGames: saved game " + name + " read (" + data.Length + " bytes)");
            }
            if (callback != null) callback(path != null, data);
        }

        string PathFor(string name, string action)
        {
            string reason = !m_platform.localUser.authenticated ? "not signed in"
                : !m_platform.SavedGamesEnabled ? "saved games not enabled"
                : string.IsNullOrEmpty(Application.persistentDataPath) ? "no data folder" : null;
            if (reason != null)
            {
                Debug.Log("PlayGames: " + reason + ", saved game " + name + " not " + action);
                return null;
            }
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return Path.Combine(Application.persistentDataPath, "cloud", name + ".bin");
        }
    }
}
