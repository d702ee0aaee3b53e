using UnityEngine;

namespace AudienceNetwork
{
    internal class AdSettingsBridge : IAdSettingsBridge
    {
		public static readonly IAdSettingsBridge Instance = createInstance ();

        internal AdSettingsBridge (){}

		private static IAdSettingsBridge createInstance() {
            // Every platform except the macOS editor gets the Android bridge; in that editor,
            // calls reach the empty methods below.
            if (Application.platform != RuntimePlatform.OSXEditor)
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
