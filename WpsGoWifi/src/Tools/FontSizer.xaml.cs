/*
 * Passes clicks on its minus and plus buttons on as the Smaller and Larger events, with the
 * original sender and event args; a click does nothing when no handler is attached.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Interaction logic for FontSizer.xaml
    /// </summary>
    public partial class FontSizer : UserControl
    {
        public event RoutedEventHandler Larger;

        public event RoutedEventHandler Smaller;

        public FontSizer()
        {
            InitializeComponent();
        }

        private void BtnMinus_OnClick(object sender, RoutedEventArgs e)
        {
            Smaller?.Invoke(sender, e);
        }

        private void BtnPlus_OnClick(object sender, RoutedEventArgs e)
        {
            Larger?.Invoke(sender, e);
        }
    }
}
