/*
 * Defines a small WPF control that shows a bindable ProductName and a delete button. Pressing the
 * button raises the control's own Click event for the parent to react to, then hides the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace LogAnalyzer
{
    /// <summary>
    /// ProductInRegistry.xaml 的互動邏輯
    /// </summary>
    public partial class ProductInRegistry : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ProductNameProperty = DependencyProperty.Register("ProductName", typeof(string), typeof(ProductInRegistry), new UIPropertyMetadata(null));

        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); }
        }

        public event RoutedEventHandler Click;

        public ProductInRegistry()
        {
            InitializeComponent();
        }


        private void Btn_DeleteThisItem_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs(e.RoutedEvent, sender));
            }
            // Hidden, unlike Collapsed, keeps the control's space in the layout.
            this.Visibility = Visibility.Hidden;
        }

        private void EmptyMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Marking the move handled stops the event from bubbling to parent elements.
            e.Handled = true;
        }
    }
}
