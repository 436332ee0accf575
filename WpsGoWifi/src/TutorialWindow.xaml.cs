/*
 * Closes on its button, and the closing handler writes the tip setting to disk only when the box
 * is ticked.
 */
using System;
using System.Windows;
using WpsGoWifi.Properties;

namespace WpsGoWifi
{
    /// <summary>
    /// The start-up tip; "do not show again" sets HideStartupTip.
    /// </summary>
    public partial class TutorialWindow : Window
    {
        public TutorialWindow()
        {
            InitializeComponent();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TutorialWindow_OnClosed(object sender, EventArgs e)
        {
            // An unticked box leaves the saved value alone, so closing here never turns the tip
            // back on.
            if (cbDontShowAgain.IsChecked == true)
            {
                Settings.Default.HideStartupTip = true;
                Settings.Default.Save();
            }
        }
    }
}
