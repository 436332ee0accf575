/*
 * Custom title bar for the startup window, with the same handlers as the main title bar. Buttons
 * minimize, maximize, restore or close the window held in AppWnd, dragging moves that window, and
 * a double-click toggles maximized. Every handler does nothing until the owner assigns AppWnd. On
 * load only the close button is made visible; the other buttons keep their XAML visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LogAnalyzer
{
    /// <summary>
    /// StartupTitleBar.xaml 的互動邏輯
    /// </summary>
    public partial class StartupTitleBar : UserControl
    {
        /// <summary>
        /// Lets the owning window add its own controls to the title bar's tool bar panel.
        /// </summary>
        public StackPanel CustomizeToolBar
        {
            get
            {
                return Startup_ToolbarCtrl;
            }
        }

        public Window AppWnd = null;    // the application window. initialize at the owner's loaded event handler.

        public StartupTitleBar()
        {
            try
            {
                // A XAML load failure is logged instead of thrown, so the control may be created
                // without its children.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Startup_Close.Visibility = Visibility.Visible;

            CheckState();
        }

        private void IB_Minimize_Click(object sender, RoutedEventArgs e)
        {
            if (AppWnd != null)
                AppWnd.WindowState = WindowState.Minimized;
        }

        private void IB_Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (AppWnd != null)
            {
                AppWnd.WindowState = WindowState.Maximized;
                CheckState();
            }
        }

        private void IB_Restore_Click(object sender, RoutedEventArgs e)
        {
            if (AppWnd != null)
            {
                AppWnd.WindowState = WindowState.Normal;
                CheckState();
            }
        }

        private void IB_Close_Click(object sender, RoutedEventArgs e)
        {
            if (AppWnd != null)
            {
                AppWnd.Close();
            }
        }

        private void CheckState()
        {
            if (AppWnd != null)
            {
                WindowState wndState = AppWnd.WindowState;
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AppWnd != null)
            {
                WindowState wndState = AppWnd.WindowState;
                // Maximized goes to Normal; Normal and Minimized both go to Maximized.
                if (wndState == WindowState.Maximized)
                    AppWnd.WindowState = WindowState.Normal;
                else
                    AppWnd.WindowState = WindowState.Maximized;
                CheckState();
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (AppWnd != null)
            {
                // DragMove needs the left button held down, which this check ensures.
                if (e.LeftButton == MouseButtonState.Pressed)
                    AppWnd.DragMove();
            }
        }

        private void EmptyMove(object sender, MouseEventArgs e)
        {
            // Marks the bubbling MouseMove as handled so ancestors, such as this control's drag
            // handler, do not receive it.
            e.Handled = true;
        }
    }
}
