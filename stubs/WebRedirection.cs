// Stand-in for WebRedirection from the maker's shared library, which is not available here. It
// holds only the link used by the installer and builds its address from a placeholder base.
using System;

namespace WebRedirection
{
    public enum LinkType
    {
        BackupUninstallFeedback,
    }

    public static class Redirector
    {
        private static readonly Uri BaseAddress = new("https://www.example.com/redirect/");

        public static Uri GetUri(LinkType link)
        {
            return new Uri(BaseAddress, link.ToString());
        }
    }
}
