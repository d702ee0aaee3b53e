using UnityEngine;

namespace AudienceNetwork
{
    internal class AdSettingsBridge : IAdSettingsBridge
    {
		public static readonly IAdSettingsBridge Instance = createInstance ();

        internal AdSettingsBridge (){}

		private static IAdSettingsBridge createInstance() {
            // Only the Android player gets the Android bridge; elsewhere calls reach the empty
            // methods below.
            if (Application.platform == RuntimePlatform.Android)
            {
                return new AdSettingsBridgeAndroid();
            }

            return new AdSettingsBridge();
		}

        public virtual void addTestDevice(string deviceID)
        {
        }

        public virtual void setUrlPrefix(string urlPrefix)
        {
        }
    }
}
