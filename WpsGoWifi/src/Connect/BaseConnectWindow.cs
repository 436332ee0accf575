/*
 * WPF window base class whose Success flag lets callers see how a connect dialog ended.
 */
using System.Windows;
using WpsGoWifi.Connect;

namespace WpsGoWifi.Connect
{
    public class BaseConnectWindow : Window
    {
        public bool Success { get; internal set; }
    }
}
