using UnityEngine;

namespace AudienceNetwork
{
    internal class AdSettingsBridgeAndroid : AdSettingsBridge
    {
        /// <summary>
        /// Both calls go to the static methods of the SDK's Java AdSettings class. Outside an Android
        /// player there is no Java VM, so they do nothing.
        /// </summary>
        public override void addTestDevice(string deviceID)
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            AndroidJavaClass adSettings = getAdSettingsObject();
            adSettings.CallStatic("addTestDevice", deviceID);
#endif
        }

        public override void setUrlPrefix(string urlPrefix)
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            AndroidJavaClass adSettings = getAdSettingsObject();
            adSettings.CallStatic("setUrlPrefix", urlPrefix);
#endif
        }

#if UNITY_ANDROID && !UNITY_EDITOR
        private AndroidJavaClass getAdSettingsObject()
        {
            return new AndroidJavaClass("com.facebook.ads.AdSettings");
        }
#endif
    }
}
