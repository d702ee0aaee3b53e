/*
 * Static entry points that pass test-device and URL-prefix settings to the shared platform bridge
 * instance.
 */
using System;

namespace AudienceNetwork
{
    public class AdSettings
    {
        
        public static void AddTestDevice (String deviceID)
        {
            // Outside the Android player the bridge's methods are empty, so this call has no
            // effect there.
            AdSettingsBridge.Instance.addTestDevice(deviceID);
        }

        public static void SetUrlPrefix(String urlPrefix)
        {
            AdSettingsBridge.Instance.setUrlPrefix(urlPrefix);
        }

    }
}
