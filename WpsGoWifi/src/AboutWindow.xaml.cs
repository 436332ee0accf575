/*
 * Shows version text and a runtime-built link, opens a support mail on request, and closes on OK
 * or when the app-wide close event fires.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using WpsGoWifi.Tools;

namespace WpsGoWifi
{
	public partial class AboutWindow
	{
		public AboutWindow()
		{
			InitializeComponent();
            // Subscribing here lets an app-wide close request shut this window too.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;

            tbVersion.Text = SystemInfo.GetVersionInfo();

            string url = SystemInfo.GetProductUrl();
			// The link is built in code because its address comes from SystemInfo at runtime, and
			// new Uri throws if that string is not an absolute URI.
			Hyperlink hp = new Hyperlink(new Run(url))
			{
				NavigateUri = new Uri(url)
			};
			hp.RequestNavigate += Hp_RequestNavigate;
			tbUrl.Inlines.Add(hp);
		}

		private void Hp_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Passes the link's address and this window to Utility.GoURL.
			Utility.GoURL(e.Uri.AbsoluteUri, this);
		}

		private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
		{
			this.Close();
		}

		private void BtnSendMail_OnClick(object sender, RoutedEventArgs e)
		{
			MailToUtility.SendSupportMail(false);
		}

		private void BtnOk_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	    private void AboutWindow_OnLoaded(object sender, RoutedEventArgs e)
	    {
        }
	}
}
