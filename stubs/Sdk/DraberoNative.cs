// Stand-in for the game's device plug-in (PelbeLor.Native.DraberoNative): the members the game
// calls. The country-code queries answer at once through their events, from this machine: it has no
// mobile network and no SIM, so those two answer "" (as the phone does without them); the device's
// country is the region of the current culture (set by LANG, e.g. LANG=ko_KR.UTF-8 gives "KR"), or
// "" when the culture has none.
using System;
using System.Globalization;

namespace PelbeLor.Native
{
    public class DraberoNative
    {
        public static DraberoNative Instance { get; private set; }

        public event Action<string> OnNetworkContryIsoEvent;

        public event Action<string> OnSimCountryIsoEvent;

        public event Action<string> OnDeviceCountryIsoEvent;

        public static void Init()
        {
            if (Instance == null)
            {
                Instance = new DraberoNative();
            }
        }

        public void GetNetworkContryIso()
        {
            if (OnNetworkContryIsoEvent != null)
            {
                OnNetworkContryIsoEvent(string.Empty);
            }
        }

        public void GetSimCountryIso()
        {
            if (OnSimCountryIsoEvent != null)
            {
                OnSimCountryIsoEvent(string.Empty);
            }
        }

        public void GetDeviceCountryIso()
        {
            string country = string.Empty;
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (!string.IsNullOrEmpty(culture.Name) && !culture.IsNeutralCulture)
            {
                country = new RegionInfo(culture.Name).TwoLetterISORegionName.ToLowerInvariant();
            }
            if (OnDeviceCountryIsoEvent != null)
            {
                OnDeviceCountryIsoEvent(country);
            }
        }
    }
}
