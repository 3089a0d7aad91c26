// Stand-in for Utils from the maker's shared library, which is not available here. It holds only
// the window extension the installer calls.
using System.Windows;

namespace Utils
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Restores a minimized window, activates it and raises it above other windows.
        /// </summary>
        public static void BringToForeground(this Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            window.Activate();
            window.Topmost = true;
            window.Topmost = false;
        }
    }
}
