/*
 * Window whose code-behind only loads its XAML-defined content.
 */
using Microsoft.Web.WebView2.Wpf;
using System.Windows;

namespace WpsGoWifi.Tools
{
    public partial class WebView2Win : Window
    {

        public WebView2Win()
        {
            InitializeComponent();
        }
    }
}
