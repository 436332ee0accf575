/*
 * Plays the storyboard keyed "sk" on the img element whenever the control turns visible and stops
 * it when the control is hidden. The IsVisibleChanged handler hooked in the constructor drives
 * both actions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Interaction logic for LoadingIcon.xaml
    /// </summary>
    public partial class LoadingIcon : UserControl
    {
        private readonly Storyboard storyboard;

        public LoadingIcon()
        {
            InitializeComponent();
            this.IsVisibleChanged += OnIsVisibleChanged;
            // FindResource throws if no resource keyed "sk" is found, so construction fails
            // instead of leaving the storyboard null.
            storyboard = (Storyboard)this.FindResource("sk");
            storyboard.Freeze();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // Begun as controllable, so that Stop on the same element ends it.
                img.BeginStoryboard(storyboard, HandoffBehavior.SnapshotAndReplace, true);
            }
            else
            {
                storyboard.Stop(img);
            }
        }
    }
}
