using System.Windows;

namespace LogAnalyzer
{
    /// <summary>
    /// Keeps a maximized window inside the work area, so it does not cover the task bar.
    /// </summary>
    public static class WindowSizing
    {
        public static void WindowInitialized(Window window)
        {
            window.MaxWidth = SystemParameters.WorkArea.Width;
            window.MaxHeight = SystemParameters.WorkArea.Height;
        }
    }
}
