// Stand-in for the maker's separate elevation library.
using System;
using System.Security.Principal;

namespace Quest.Elevation
{
    public static class ElevationTools
    {
        /// <summary>
        /// True on Windows NT 6 (Vista) or later.
        /// </summary>
        public static bool IsReallyVista()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        public static bool IsElevated()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
