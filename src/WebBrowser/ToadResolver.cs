using System;
using Quest.Toad.Settings;

namespace Quest.Toad.WebBrowser
{
    public static class ToadResolver
    {
        /// <summary>
        /// The absolute address of a link; a relative one is taken against the download page.
        /// </summary>
        public static string ResolveLink(string link)
        {
            return new Uri(new Uri(ToadSettings.ToadStudioOnlineURL), link).AbsoluteUri;
        }
    }
}
