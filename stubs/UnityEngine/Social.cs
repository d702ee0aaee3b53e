// Stand-in for UnityEngine's Social and UnityEngine.SocialPlatforms (the Unity engine is not here): Social forwards to
// the active platform; the default one has a user who is not signed in and reports that fail.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_active;

        // Settable; null restores the default local platform.
        public static ISocialPlatform Active { get => s_active ?? (s_active = new Local()); set => s_active = value; }
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);

        sealed class Local : ISocialPlatform, ILocalUser
        {
            public bool authenticated => false;
            public ILocalUser localUser => this;
            public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        }
    }
}
