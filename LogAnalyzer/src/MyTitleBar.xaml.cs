/*
 * Turns a user control into a custom window title bar. Its buttons minimize, maximize, restore and
 * close the window held in AppWnd, dragging it moves that window, and a double-click toggles
 * maximized. Every handler does nothing until the owner assigns AppWnd, which the owner is
 * expected to do in its own Loaded handler. After each maximize or restore, CheckState swaps which
 * of the Maximize and Restore buttons is visible so they match the window's state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LogAnalyzer
{
    /// <summary>
    /// MyTitleBar.xaml 的互動邏輯
    /// </summary>
    public partial class MyTitleBar : UserControl
    {
        /// <summary>
        /// Exposes the inner tool bar panel so the owning window can add its own controls to the
        /// title bar.
        /// </summary>
        public StackPanel CustomizeToolBar
        {
            get
            {
                return IB_ToolbarCtrl;
            }
        }

        public Window AppWnd = null;    // the application window. initialize at the owner's loaded event handler.

        public MyTitleBar()
        {
            try
            {
                // A XAML load failure is logged rather than thrown, so the control is still
                // created, possibly without its children.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            IB_Minimize.Visibility = Visibility.Visible;
            IB_Restore.Visibility = Visibility.Visible;
            IB_Close.Visibility = Visibility.Visible;

            // If AppWnd is still null here, CheckState returns early: Maximize keeps its XAML
            // visibility and Restore stays visible.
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

        /// <summary>
        /// Shows exactly one of Maximize and Restore for a Normal or Maximized window; a Minimized
        /// window leaves both as they were.
        /// </summary>
        private void CheckState()
        {
            if (AppWnd == null)
                return;

            WindowState wndState = AppWnd.WindowState;
            if (wndState == WindowState.Normal)
            {
                IB_Maximize.Visibility = Visibility.Visible;
                IB_Restore.Visibility = Visibility.Collapsed;
            }
            if (wndState == WindowState.Maximized)
            {
                IB_Maximize.Visibility = Visibility.Collapsed;
                IB_Restore.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AppWnd != null)
            {
                // Any state other than Maximized, including Minimized, goes to Maximized.
                AppWnd.WindowState = AppWnd.WindowState == WindowState.Maximized
                    ? WindowState.Normal
                    : WindowState.Maximized;
                CheckState();
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, hence the check.
            if (AppWnd != null && e.LeftButton == MouseButtonState.Pressed)
                AppWnd.DragMove();
        }

        private void EmptyMove(object sender, MouseEventArgs e)
        {
            // Marking the bubbling MouseMove as handled keeps it from reaching ancestors, so
            // moving over an element wired to this does not start a window drag.
            e.Handled = true;
        }
    }
}
