// Stand-in for the licence component, which can't be had here. It refuses every licence, always:
// no key, date, setting or build passes it.
using System;
using System.Globalization;

namespace Quest.Toad.Map
{
    public static class MapValidation
    {
        /// <summary>
        /// False: the licence dialog is shown rather than the freeware-expired message.
        /// </summary>
        public static bool IsExpiredFreeware
        {
            get { return false; }
        }

        /// <summary>
        /// Validates the stored licence: refused.
        /// </summary>
        public static bool Initialize()
        {
            return false;
        }

        /// <summary>
        /// 0 would mean a valid analyst licence; this answers "not valid".
        /// </summary>
        public static int IsValidAnalystLicense()
        {
            return 1;
        }

        /// <summary>
        /// True where the date, written month/day/year, is past.
        /// </summary>
        public static bool IsExpiredAppDate(string date)
        {
            return DateTime.ParseExact(date, "M/d/yyyy", CultureInfo.InvariantCulture) < DateTime.Today;
        }
    }
}
