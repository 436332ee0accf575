/*
 * Runs a dictionary lookup window: text that is typed or passed in is looked up with a Google or
 * Baidu engine, and the result is shown in a WebView2 browser that lives in a separate owned
 * window kept aligned over this one. On load, the window creates a WebView2 environment, shows and
 * then hides the browser window, restores the last target language and picks up any word saved for
 * TTS recovery. Once the browser core is ready, the pending word is written into the text box.
 * Each text change restarts a one-second debounce timer, and its tick calls the selected engine. A
 * result arrives in one of three ways: as a return code, as translated text wrapped in local HTML,
 * or as a URL from the Baidu callback that is navigated to and then trimmed by an injected page
 * script. The waitBaidu flag links these paths: a lookup sets it, ShowResult clears it, and
 * NavigationCompleted checks it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using WpsGoWifi.Properties;
using WpsGoWifi.Tools;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using Utility = WpsGoWifi.Tools.Utility;
// ReSharper disable InconsistentNaming

namespace WpsGoWifi.Translate
{
    public partial class DictionaryWindow : Window
    {
        /// <summary>
        /// Debounce interval in milliseconds. Typing restarts the countdown, so a lookup starts
        /// only after one second without changes.
        /// </summary>
        private const int SEARCH_DELAY = 1000;
        /// <summary>
        /// Upper bound, in seconds, on how long NavigationCompleted waits for the injected script
        /// before it hides the progress bar.
        /// </summary>
        private const int JS_DELAY_S = 10;
        /// <summary>
        /// Seconds the wait timer allows after a navigation starts before it reloads the page once.
        /// </summary>
        private const int RETRY_DELAY = 3;
        /// <summary>
        /// Offsets from this window's Left and Top to the browser window's position. For example,
        /// with the window at Left=100, Top=50, the browser sits at 125, 168.
        /// </summary>
        private const int BROWSER_X = 25;
        private const int BROWSER_Y = 118;

        /// <summary>
        /// Zoom limits for the font buttons: each press changes ZoomFactor by 0.1, and steps are
        /// bounded by 1.5 above and 0.5 below.
        /// </summary>
        private const double DELTA_BROWSER_ZOOM = 0.1;
        private const double MAX_ZOOM = 1.5;
        private const double MIN_ZOOM = 0.5;
        
        private string sourceLangCode;
        /// <summary>
        /// Set only from the target-language combo box, so it holds the language of the current
        /// selection.
        /// </summary>
        private string targetLangCode;
        /// <summary>
        /// One-shot debounce timer: it stops itself in its tick handler and is restarted by each
        /// text change.
        /// </summary>
        private readonly DispatcherTimer m_TimerCheckInput = new DispatcherTimer();
        /// <summary>
        /// Started when a callback URL is navigated to. Stopped by a completed navigation, by the
        /// error callback and on close; if none of these happens within three seconds, it reloads
        /// the page.
        /// </summary>
        private readonly DispatcherTimer baiduWaitTimer = new DispatcherTimer();    // 軟體Bug导致等不到回應
        /// <summary>
        /// True from the start of a lookup until ShowResult runs. NavigationCompleted ignores every
        /// navigation while it is false, for either engine.
        /// </summary>
        private bool waitBaidu;
        /// <summary>
        /// Set once the CoreWebView2 is initialised and its events are wired. Until then, SetWord
        /// only stores the word, and language changes do not start a lookup.
        /// </summary>
        private bool browserReady;
        /// <summary>
        /// Word waiting for the browser to become ready. BrowserTraslated_Loaded copies it into the
        /// text box.
        /// </summary>
        private string initialWord;

        /// <summary>
        /// Environment created once in InitWebviewEnvironment and passed to
        /// EnsureCoreWebView2Async, so the browser uses that user data folder.
        /// </summary>
        private CoreWebView2Environment env;
        /// <summary>
        /// Separate window hosting the browser control. It stays null until Loaded and is set back
        /// to null on close, so handlers that run outside that span check it.
        /// </summary>
        private WebView2Win webView2Win;

        /// <summary>
        /// The targetLangCode argument is not stored here; the target language comes from the combo
        /// box once SetLastTargetLang selects an item.
        /// </summary>
        public DictionaryWindow(string word, string sourceLangCode, string targetLangCode)
        {
            InitializeComponent();
            this.sourceLangCode = sourceLangCode;
            this.initialWord = word;
            m_TimerCheckInput.Tick += TimerCheckInput_Tick;
            m_TimerCheckInput.Interval = new TimeSpan(0, 0, 0, 0, SEARCH_DELAY);
            // The text box is still empty at this point, so this leaves the speak button disabled.
            CheckTtsSource(sourceLangCode);
            
            GoogleDictionary.Init();
            baiduWaitTimer.Interval = new TimeSpan(0, 0, 0, RETRY_DELAY);
            baiduWaitTimer.Tick +=BaiduWaitTimer_Tick;

            // A zh-CN interface swaps the Google, YouTube and Wikipedia search buttons for Baidu,
            // Youku and Baidu Baike, and selects engine index 1 (Baidu).
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN")
            {
                btnSearchGoogle.Visibility = btnSearchYoutube.Visibility = btnSearchWiki.Visibility = Visibility.Collapsed;
                btnSearchBaidu.Visibility = btnSearchYouku.Visibility = btnSearchBdWiki.Visibility = Visibility.Visible;
                cbEngine.SelectedIndex = 1;
            }

            // Kept disabled until text appears; CheckTtsSource enables it on text changes when the
            // source language supports speech.
            btnSpeak.IsEnabled = false;
            // The handlers are attached after the constructor sets SelectedIndex, so the zh-CN
            // engine choice above does not start a lookup.
            cbEngine.SelectionChanged += CbEngine_OnSelectionChanged;
            cbTargetLang.SelectionChanged += CbTargetLang_OnSelectionChanged;
            cbTargetLang.ItemsSource = Languages.TargetDictLangs;
            // Browser setup waits for Loaded because the browser window is sized from
            // browserGrid's ActualWidth and ActualHeight.
            Loaded += DictionaryWindow_Loaded;
        }
        
        
        // Events ---------------------------------------------------------------
        
        private async void DictionaryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first so that setup runs only once, even if Loaded is raised again.
            Loaded -= DictionaryWindow_Loaded;
            // Without a WebView2 environment the window cannot show results, so it closes after
            // InitWebviewEnvironment has shown its message.
            if (!await InitWebviewEnvironment())
            {
                Close();
                return;
            }

            // The browser window is owned by this window and matches the grid it covers, so it
            // moves, minimises and closes with its owner.
            webView2Win = new WebView2Win {Owner = this, Width = browserGrid.ActualWidth, Height = browserGrid.ActualHeight};
            webView2Win.Left = Left + BROWSER_X;
            webView2Win.Top = Top + BROWSER_Y;
            webView2Win.browserTraslated.Loaded += BrowserTraslated_Loaded;
            // Showing the window lets the browser control load and raise Loaded; hiding it right
            // away keeps the empty browser out of sight until a result is shown.
            webView2Win.Show();
            webView2Win.Visibility = Visibility.Hidden;
            
            // Runs before browserReady is set. The selection change it causes updates
            // targetLangCode but does not start a lookup.
            SetLastTargetLang();
            // The recovered word only takes effect if this runs before BrowserTraslated_Loaded
            // copies initialWord into the text box.
            RecoverFromTTS();
        }

        /// <summary>
        /// TTS_FALLBACK_WORKAROUND
        /// </summary>
        private void RecoverFromTTS()
        {
            // Flag left in settings so that the next dictionary window reloads the word saved to
            // the recovery file.
            if (Settings.Default.RecoverDictFromTTS)
            {
                // Cleared before the file is read, so a read that fails is not retried on later
                // openings.
                Settings.Default.RecoverDictFromTTS = false;
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_NORMAL_LOG, "Recovering TTS dictionary...");
                
                string text = null;
                string path = System.IO.Path.Combine(Utility.RecoveryDirectory, "dict.txt");
                try
                {
                    // The file is read and then deleted, so a recovered word is used at most once.
                    // If the read throws, the file stays and text stays null.
                    text = System.IO.File.ReadAllText(path);
                    System.IO.File.Delete(path);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.LL_ERROR_LOG, "Failed to recover TTS dictionary text. " + ex);
                }

                // A missing or empty file leaves initialWord as the word given to the constructor.
                if (string.IsNullOrEmpty(text))
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.LL_NORMAL_LOG, "Recover TTS dictionary text, but text is empty!");
                    return;
                }

                // Replaces the constructor's word; BrowserTraslated_Loaded later writes this value
                // into the text box.
                initialWord = text;        // Note: now on browserTranslated_Loaded(), tb.Text is empty ""
            }
        }

        /// <summary>
        /// Completes browser setup and then releases the pending word and the inputs. Any failure
        /// is only logged, and the inputs stay as they were.
        /// </summary>
        private async void BrowserTraslated_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the shared environment from InitWebviewEnvironment; the CoreWebView2
                // properties below exist only after this await.
                await webView2Win.browserTraslated.EnsureCoreWebView2Async(env);
                webView2Win.browserTraslated.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView2Win.browserTraslated.CoreWebView2.Settings.AreDevToolsEnabled = false;

                // NavigationCompleted and the Baidu callbacks are wired before browserReady is
                // set, so no lookup can start before its results can be received.
                webView2Win.browserTraslated.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                Baidu.UrlCallback += Baidu_UrlCallback;
                Baidu.ErrorCallback += Baidu_ErrorCallback;
                // From here on, SetWord, SetSourceLanguage and the target-language combo start
                // lookups instead of only storing values.
                browserReady = true;

                if (!string.IsNullOrWhiteSpace(initialWord))		// 靠程式寫入文字要触发事件
                {
                    // Writing the text box, rather than calling the tick directly, sends the word
                    // through the same debounced path as typing.
                    tbText.Text = initialWord;
                }

                // The inputs are enabled only after the browser is ready; a failure above skips
                // these lines.
                tbText.IsEnabled = true;
                cbTargetLang.IsEnabled = cbEngine.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_ERROR_LOG, "Failed to init webview2: " + ex);
            }
        }

        /// <summary>
        /// Returns false, after logging and showing a message, when the data folder cannot be
        /// created or the WebView2 runtime environment cannot be created.
        /// </summary>
        private async Task<bool> InitWebviewEnvironment()
        {
            string webview2Dir = Utility.Webview2Directory;
            try
            {
                if (!System.IO.Directory.Exists(webview2Dir))
                {
                    System.IO.Directory.CreateDirectory(webview2Dir);
                }
                // A null browser folder selects the installed WebView2 runtime; the second
                // argument sets the user data folder.
                env = await CoreWebView2Environment.CreateAsync(null, webview2Dir);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_ERROR_LOG, "Failed to set webview2 data: " + ex);
                // This message is shown with this window as owner, because the browser window does
                // not exist yet.
                MessageBox.Show(this, Properties.Resources.MsgWebviewNotFound, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Each change stops the countdown and starts it again, so typing "cat" with short pauses
        /// causes one lookup, about 1000 ms after the last key. Clearing the box only stops the
        /// timer.
        /// </summary>
        private void TbText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            m_TimerCheckInput.Stop();
            CheckTtsSource(sourceLangCode);

            if (!string.IsNullOrEmpty(tbText.Text))
            {
                m_TimerCheckInput.Start();
            }
        }
        
        
        /// <summary>
        /// Performs one lookup for the current text. It is called by the debounce timer, by the
        /// one-shot engine timer, and directly with a null sender from the language handlers; a
        /// null sender skips the stop.
        /// </summary>
        private void TimerCheckInput_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer)?.Stop();

            // Empty text restores the idle layout and blanks the page instead of calling an
            // engine.
            if (string.IsNullOrEmpty(tbText.Text))
            {
                webView2Win.Visibility = Visibility.Visible;
                progressBar.Visibility = Visibility.Collapsed;
                webView2Win.browserTraslated.Visibility = Visibility.Visible;
                cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = true;
                // Errors from navigating to null are swallowed, so the page may keep its old
                // content.
                try { webView2Win.browserTraslated.NavigateToString(null); } catch { /* ignore */ }
                return;
            }

            // Without a connection, a message is shown and the idle layout restored; no engine is
            // called.
            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(FindOwner(), Properties.Resources.MsgCheckInternetOnDict, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                webView2Win.Visibility = Visibility.Visible;
                progressBar.Visibility = Visibility.Collapsed;
                webView2Win.browserTraslated.Visibility = Visibility.Visible;
                cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = true;
                try { webView2Win.browserTraslated.NavigateToString(null); } catch { /* ignore */ }
                return;
            }

            // Locks the inputs while a lookup runs; ShowResult undoes all of these settings.
            tbText.IsReadOnly = true;
            webView2Win.Visibility = Visibility.Hidden;
            progressBar.Visibility = Visibility.Visible;
            webView2Win.browserTraslated.Visibility = Visibility.Collapsed;
            cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = false;

            // For a right-to-left target such as Arabic, both the browser window and the control
            // switch to RightToLeft before any result arrives.
            webView2Win.FlowDirection = webView2Win.browserTraslated.FlowDirection = Languages.IsRTL(targetLangCode) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Arms NavigationCompleted for the page that the engine callback will open. ShowResult
            // disarms it.
            waitBaidu = true;
            // ret first holds the interface language id passed to the engine call, and is then
            // reused for the engine's return code.
            int ret = GoogleDictionary.GetUiLangId(System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower());

            // Google branch. A return of 0 shows nothing here: the page arrives through the URL
            // callback and NavigationCompleted, and until then the progress bar stays visible.
            if (cbEngine.SelectedIndex == 0)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_TRACE_LOG, $"GoogleDictionaryWV2() source={sourceLangCode}, target={targetLangCode}, text={tbText.Text}, ui={ret}");
                ret = Baidu.GoogleDictionaryWV2(sourceLangCode, targetLangCode, tbText.Text, ret);
                // 6 means the dictionary does not cover this language pair, so the text goes to
                // Google Translate instead. For example, a successful translation "hola" is
                // wrapped as HTML and shown at once.
                if (ret == 6)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.LL_NORMAL_LOG, "Google dict not supported, try translate, source=" + sourceLangCode + ", target=" + targetLangCode);
                    // If the translation fails, its code replaces ret and is classified below; 6
                    // again counts as unsupported.
                    ret = (int)GoogleTranslate.TranslateContext(GoogleTranslate.GetPPTranslateId(sourceLangCode), GoogleTranslate.GetPPTranslateId(targetLangCode), 
                        GoogleTranslate.GetUiLangId(System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower()), 
                        tbText.Text, out string resultText, out _);

                    if (ret == 0)
                    {
                        bool isRTL = Languages.IsRTL(targetLangCode);
                        resultText = WrapHtml(resultText, isRTL);
                        ShowResult(resultText, Properties.Resources.CopyrightGoogle);
                    }
                }
                if (ret == 7 ||	// PN970受限語言解釋頁回到翻譯頁
                    ret == 4 ||
                    ret == 6)
                {
                    ShowResult(" ", null);
                    MessageBox.Show(FindOwner(), Properties.Resources.MsgUnsupportedDict, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Codes 100 to 102 are reported with the WebView2-not-found message.
                if (ret == 102 || ret == 101 || ret == 100)
                {
                    ShowResult(null, null);
                    MessageBox.Show(FindOwner(), Properties.Resources.MsgWebviewNotFound, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Any code of 103 or more is reported as a WebView2 version that is too old. This
                // box is owned by this window rather than the browser window.
                if (ret >= 103)
                {
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgWebviewTooLow, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Any other non-zero code shows a page that echoes the input, so the user still
                // sees the word together with the Google notice.
                if (ret != 0)
                {
                    string html = GenerateFakeResult();
                    ShowResult(html, Properties.Resources.CopyrightGoogle);
                    Logger.WriteLog("Dictionary", LOG_LEVEL.LL_SUB_FUNC, "Google dict error: " + ret + ", source=" + sourceLangCode + ", target=" + targetLangCode);
                }
                // Tracking also runs after the echoed error page, but not after the early returns
                // above.
                MatomoAnalytics.TrackDict(WPS_OP.Dictionary, WPS_DICT_TYPE.Google, sourceLangCode, targetLangCode);
            }
            else if (cbEngine.SelectedIndex == 1)
            {
                // Baidu branch. It follows the same pattern, except that 7 is the code for an
                // unsupported dictionary and the fallback is Baidu's own translator.
                ret = Baidu.BaiduDictionaryWV2(sourceLangCode, targetLangCode, tbText.Text, ret);
                // Example: Baidu has no dictionary entry for the pair, so Baidu.Translate runs,
                // and on 0 its text is wrapped and shown right away.
                if (ret == 7)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.LL_NORMAL_LOG, "Baidu dict not supported, try translate, source=" + sourceLangCode + ", target=" + targetLangCode);
                    ret = Baidu.Translate(Baidu.GetBaiduTranslateId(sourceLangCode), Baidu.GetBaiduTranslateId(targetLangCode), tbText.Text, out string resultText);

                    if (ret == 0)
                    {
                        bool isRTL = Languages.IsRTL(targetLangCode);
                        resultText = WrapHtml(resultText, isRTL);
                        ShowResult(resultText, Properties.Resources.CopyrightBaidu);
                    }
                }
                // 7 (still unsupported after the fallback) and 4 both blank the page and show the
                // unsupported message.
                if (ret == 7 ||
                    ret == 4)   // PN970受限語言解釋頁回到翻譯頁
                {
                    ShowResult(" ", null);
                    MessageBox.Show(FindOwner(), Properties.Resources.MsgUnsupportedDict, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // A remaining non-zero code echoes the input with the Baidu notice and is logged
                // with both language codes.
                if (ret != 0)
                {
                    string html = GenerateFakeResult();
                    ShowResult(html, Properties.Resources.CopyrightBaidu);
                    Logger.WriteLog("Dictionary", LOG_LEVEL.LL_SUB_FUNC, "Baidu dict error: " + ret + ", source=" + sourceLangCode + ", target=" + targetLangCode);
                }
                MatomoAnalytics.TrackDict(WPS_OP.Dictionary, WPS_DICT_TYPE.Baidu, sourceLangCode, targetLangCode);
            }
        }
        
        /// <summary>
        /// Fires when no finished navigation stopped the timer within three seconds. It reloads the
        /// page, which raises NavigationCompleted again.
        /// </summary>
        private void BaiduWaitTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped first so that each start causes at most one reload; a later callback URL
                // starts it again.
                baiduWaitTimer.Stop();
                webView2Win.browserTraslated.Reload();
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_SUB_FUNC, "Wait timer reached! Try refresh browser.");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_ERROR_LOG, "BaiduWaitTimer_Tick() error: " + ex);
            }
        }

        /// <summary>
        /// Receives the result URL from an engine call and opens it in the browser.
        /// NavigationCompleted then injects the page script.
        /// </summary>
        private void Baidu_UrlCallback(object sender, BaiduUrlArgs e)
        {
            // When the global flag says the dictionary may not process URLs, the callback is
            // ignored.
            if (!GlobalEvent.CanDictionaryProcessUrl)
            {
                return;
            }

            Logger.WriteLog("Dictionary", LOG_LEVEL.LL_TRACE_LOG, "UrlCallback: " + e.URL);
            if (!string.IsNullOrEmpty(e.URL))
            {
                try
                {
                    // The wait timer starts only after Navigate succeeds; if Navigate throws, the
                    // error is logged and no reload is scheduled.
                    webView2Win.browserTraslated.CoreWebView2.Navigate(e.URL);
                    baiduWaitTimer.Start();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.LL_ERROR_LOG, "Baidu_UrlCallback() error: " + ex);
                }
            }
        }

        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Logger.WriteLog("Dictionary", LOG_LEVEL.LL_TRACE_LOG, "CoreWebView2_NavigationCompleted()");
            // Navigations that this window starts itself, such as NavigateToString in ShowResult,
            // arrive here after waitBaidu has been cleared, so they are ignored.
            if (!waitBaidu)
            {
                return;
            }

            // Any error other than Unknown, ConnectionAborted or OperationCanceled ends the
            // lookup: the input text is shown as the page and the connection message appears.
            if (e.WebErrorStatus != CoreWebView2WebErrorStatus.Unknown &&
                e.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted &&
                e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled)
            {
                ShowResult(tbText.Text, null);
                MessageBox.Show(FindOwner(), Properties.Resources.MsgCheckInternetOnDict, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Aborted or canceled navigations are only logged; waitBaidu stays true, so a later
            // navigation, or the wait timer's reload, can still finish the lookup.
            if (e.WebErrorStatus != CoreWebView2WebErrorStatus.Unknown)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_TRACE_LOG, "WebErrorStatus=" + e.WebErrorStatus.ToString());
                return;
            }
            // Only a navigation reporting Unknown reaches this point, and it counts as the loaded
            // result page, so the reload timer is no longer needed.
            baiduWaitTimer.Stop();

            // Started before the script runs, so the ten seconds cover both choosing and executing
            // the script.
            Task delayTask = Task.Delay(new TimeSpan(0, 0, 0, JS_DELAY_S));		// 等網站動畫載入完
            string strScript = "";
            // Google engine. The script depends on which site the engine sent the browser to.
            if (cbEngine.SelectedIndex == 0)
            {
                // The Google engine can also land on Yahoo's dictionary host; that page gets its
                // own script.
                if (webView2Win?.browserTraslated != null &&
                    webView2Win.browserTraslated.CoreWebView2.Source.Contains("dictionary.search.yahoo.com"))		// Bug 64419. 英文圖片無法用google dict，改用yahoo
                {
                    // The script adds the tohide and tocutmargin style classes once the head
                    // exists. Then, every millisecond for up to 3000 ticks, it hides the listed
                    // blocks by replacing their class. It sends the explanation text, or an empty
                    // string when the no-result block appears, through
                    // WebViewCallback.SendMessage, and sends it only once.
                    strScript = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
                    document.head.insertAdjacentHTML('beforeend', '<style>.tocutmargin{margin:0}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);
                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;   
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;     
                    var timeoutID = setInterval(function() {
                        if(document.getElementById('sticky-hd')){
                            document.getElementById('sticky-hd').setAttribute('class','tohide');
                        }
                        if(document.getElementById('ys')){
                            document.getElementById('ys').setAttribute('class','tohide');
                        }
                        if(document.getElementById('sidebar')){
                            document.getElementById('sidebar').setAttribute('class','tohide');
                        }
                        if(document.getElementById('right')){
                            document.getElementById('right').setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('bdc').length>0){
                            document.getElementsByClassName('bdc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_k_plus').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_k_plus')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_native_ads').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_native_ads')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compText mt-15 mb-15').length>0){
                            document.getElementsByClassName('compText mt-15 mb-15')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compTextList').length>0){
                            document.getElementsByClassName('compTextList')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementById('results')){
                            document.getElementById('results').setAttribute('class','tocutmargin');
                            document.getElementById('results').removeAttribute('id','results');
                        }
                        if(!isGetResult && document.getElementsByClassName('fz-16 fl-l dictionaryExplanation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('fz-16 fl-l dictionaryExplanation')[0].innerText,'Yahoo',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('w-100p fz-16 va-mid ta-c').length>0){
                            Callback.SendMessage('','Yahoo',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";
                }
                else
                {
                    // The script works like the Yahoo one: it adds tohide and adjustheight
                    // classes, then polls every millisecond for up to 3000 ticks, hides page parts
                    // and resets frame heights. It sends the first text found in the listed result
                    // blocks once, tagged 'Google'.
                    strScript = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
//hide用
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
//有時高度會壞
                    document.head.insertAdjacentHTML('beforeend', '<style>.adjustheight{height:auto}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);

                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;    
                    var timeoutID = setInterval(function() {
// adjust height
                        if(document.getElementsByClassName('frame').length>0){
                            document.getElementsByClassName('frame')[0].setAttribute('class','adjustheight');
                        }
//google 可能出現兩種頁面
//跳出框
                        if(document.getElementsByClassName('notification-area').length>0){
                            document.getElementsByClassName('notification-area')[0].setAttribute('class','tohide');
                        }
//額頭
                        if(document.getElementsByClassName('pGxpHc').length>0){
                            document.getElementsByClassName('pGxpHc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('gb_Vd').length>0){
                            document.getElementsByClassName('gb_Vd')[0].setAttribute('class','tohide');
                        }
// 結果大框框的上半部
                        if(document.getElementsByClassName('rm1UF dHeVVb UnxENd').length>0){
                            document.getElementsByClassName('rm1UF dHeVVb UnxENd')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('aCQag').length>0){
                            document.getElementsByClassName('aCQag')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('hgbeOc').length>0){
                            document.getElementsByClassName('hgbeOc')[0].setAttribute('class','tohide');
                        }
// 結果大框框，有底部翻譯再刪
                        if(document.getElementsByClassName('ccvoYb').length>0 && document.getElementsByClassName('jTj8gd').length>0){
                            //document.getElementsByClassName('ccvoYb')[0].setAttribute('class','tohide');
                            if(!isGetResult && document.getElementsByClassName('kgnlhe').length>0){
                                Callback.SendMessage(document.getElementsByClassName('kgnlhe')[0].innerText, 'Google',count);
                                isGetResult = true;
                            }
                        }
                        //if(document.getElementsByClassName('tlid-source-target').length>0 && document.getElementsByClassName('gt-cd-c').length>1){
                            //if(document.getElementsByClassName('gt-cd-c')[1].childElementCount >0)
                                //document.getElementsByClassName('tlid-source-target')[0].setAttribute('class','tohide');
                        //}
//'提供意見'字串
                        if(document.getElementsByClassName('a88hkc').length>0){
                            document.getElementsByClassName('a88hkc')[0].setAttribute('class','tohide');
                        }
//底部
                        if(document.getElementsByClassName('VlPnLc').length>0){
                            document.getElementsByClassName('VlPnLc')[0].setAttribute('class','tohide');
                        }
//上方空白
                        if(document.getElementsByClassName('VjFXz').length>0){
                            document.getElementsByClassName('VjFXz')[0].setAttribute('class','tohide');
                        }
// find result
                        if(!isGetResult && document.getElementsByClassName('VIiyi').length>0){
                            Callback.SendMessage(document.getElementsByClassName('VIiyi')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('tlid-translation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('tlid-translation')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";
                }
            }
            else if (cbEngine.SelectedIndex == 1)
            {
                // For English to Simplified Chinese, Baidu's dictionary page is used with a script
                // that keeps its own layout; every other Baidu pair uses the general script below.
                if (targetLangCode == "zh-CN" && sourceLangCode == "en")	// 英翻中查字典頁面捲動特性比較好（選中的會露出來）直接用，英翻中比較好
                {
                    // The script runs on jQuery's document-ready and relies on the page's own $.
                    // Every 10 ms for up to 3000 ticks, it hides the listed ids and classes,
                    // narrows the containers and removes the left translation pane. It hides the
                    // translation block when a simple dictionary entry is present, and sends the
                    // output text once, tagged 'Baidu'.
                    strScript = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight',
                                        'app-read'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'translate-left',
                                        'spread-wrap',
                                        'output-hd',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(document.getElementsByClassName('translate-main clearfix').length>0){
                                        if(document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left').length>0){
                                            document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left')[0].remove();
                                        }
                                    }
                                    if(document.getElementsByClassName('simple-dict simple-dict-f').length>0){
                                        $('.translate-main').hide();
                                    }
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);
                        })";
                }
                else
                {
                    // The script matches the variant above, except that it hides the trans-left
                    // class directly and does not check for a simple dictionary entry before
                    // reporting the output text.
                    strScript = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'trans-left',
                                        'output-hd',
                                        'spread-wrap',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);                   
                        })";
                }
            }

            // The window may have closed while this handler was still running; without the browser
            // window there is nothing left to script.
            if (webView2Win == null)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_NORMAL_LOG, "Navigated but webView2Win is null!");
                return;
            }
            try
            {
                // ExecuteScriptAsync completes once the script's top-level code has run. The
                // intervals it sets keep polling the page after this await.
                Task scriptTask = webView2Win.browserTraslated.ExecuteScriptAsync(strScript);
                // Waits for the script or the ten-second delay, whichever finishes first, so a
                // stalled script cannot keep the progress bar visible.
                await Task.WhenAny(delayTask, scriptTask);
                ShowResult(null, null);		    // hide progress bar

                if (cbEngine.SelectedIndex == 1)
                {
                    lbCopyright.Content = Properties.Resources.CopyrightBaidu;
                }
                else if (sourceLangCode == "en" && targetLangCode == "zh-TW")
                {
                    lbCopyright.Content = Properties.Resources.CopyrightYahoo;
                }
                else
                {
                    lbCopyright.Content = Properties.Resources.CopyrightGoogle;
                }
            }
            catch (Exception ex)
            {
                // Script failures are written to the console and the log and shown to the user;
                // the progress state is not restored on this path.
                Console.WriteLine(ex);
                MessageBox.Show(FindOwner(), "Navigate error: " + ex);
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_ERROR_LOG, "Navigate error: " + ex);
            }
        }
        
        /// <summary>
        /// The engine reports an error as text in e.URL. That text becomes the page content, and
        /// the reload timer is stopped.
        /// </summary>
        private void Baidu_ErrorCallback(object sender, BaiduUrlArgs e)
        {
            string msg = "Error: " + e.URL;
            Console.WriteLine(msg);
            Logger.WriteLog("Dictionary", LOG_LEVEL.LL_SUB_FUNC, msg);

            ShowResult(e.URL, null);
            baiduWaitTimer.Stop();
        }

        /// <summary>
        /// Returns the window from loading to idle and, when there is text, shows it as the page.
        /// Every lookup path ends here, including NavigationCompleted's call with null.
        /// </summary>
        private void ShowResult(string resultText, string copyright)
        {
            // Cleared before navigating, so the NavigateToString below does not trigger script
            // injection in NavigationCompleted.
            waitBaidu = false;
            webView2Win.Visibility = Visibility.Visible;
            progressBar.Visibility = Visibility.Collapsed;
            tbText.IsReadOnly = false;
            webView2Win.browserTraslated.Visibility = Visibility.Visible;
            cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = true;
            
            if (string.IsNullOrEmpty(resultText))
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_NORMAL_LOG, "Show empty result.");
                lbCopyright.Content = null;
                return;
            }

            try
            {
                lbCopyright.Content = copyright;
                // resultText is treated as HTML, so plain error text from the callbacks is shown
                // as is.
                webView2Win.browserTraslated.NavigateToString(resultText);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_SERIOUS_ERROR, "NavigateToString error: " + e.Message);
                // If the content cannot be shown, the browser is hidden rather than left showing
                // an old result.
                webView2Win.browserTraslated.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Selects the saved target language, or one derived from the interface culture, in the
        /// combo box. The selection handler then stores it in targetLangCode.
        /// </summary>
        private void SetLastTargetLang()
        {
            string langCode = Settings.Default.LastDictionaryLang;
            if (string.IsNullOrEmpty(langCode))
            {
                // Without a saved choice, the two-letter interface language is used. For example,
                // a "fr-FR" interface gives "fr".
                langCode = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                if (langCode == "zh")
                {
                    if (System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN")
                    {
                        langCode = "zh-CN";
                    }
                    else
                    {
                        langCode = "zh-TW";
                    }
                }
                else if (langCode == "en")
                {
                    // An English interface defaults to Spanish as the target.
                    langCode = "es";
                }
            }
            
            // If no item matches, the first item (index 0) is selected and the setting is left
            // unchanged here.
            int idx = 0;
            for (int i = 0; i < cbTargetLang.Items.Count; i++)
            {
                var item = cbTargetLang.Items[i] as LangModel;
                if (item != null && item.LanguageCode == langCode)
                {
                    idx = i;
                    // Stored only when the code exists in the list; the selection handler stores
                    // the chosen item's code as well.
                    Settings.Default.LastDictionaryLang = langCode;
                    break;
                }
            }
            // If the index already equals the current selection, no SelectionChanged is raised,
            // and targetLangCode keeps its value.
            cbTargetLang.SelectedIndex = idx;
        }

        /// <summary>
        /// Switching engines restores the target language and schedules a lookup with the new
        /// engine.
        /// </summary>
        private void CbEngine_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLastTargetLang();
            if (tbText == null)
            {
                return;
            }

            // A new one-shot timer delays the lookup by 20 ms; TimerCheckInput_Tick stops it
            // through its sender after the first tick.
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += TimerCheckInput_Tick;
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(20);  // 避免使用者來不及回應不翻譯？
            dispatcherTimer.Start();
        }
        
        /// <summary>
        /// Records the chosen target language and, once the browser is ready and there is text,
        /// repeats the lookup at once without the debounce.
        /// </summary>
        private void CbTargetLang_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedLang = cbTargetLang.SelectedItem as LangModel;
            if (selectedLang != null)
            {
                // Both the setting and targetLangCode take the item's code, so the next window
                // opens with the same target.
                Settings.Default.LastDictionaryLang = targetLangCode = selectedLang.LanguageCode;
                if (browserReady && !string.IsNullOrEmpty(tbText.Text))	    // 防止動過combobox的時候tbText還是null會出exception
                {
                    // Called directly with a null sender, so the debounce timer is not touched.
                    TimerCheckInput_Tick(null, null);
                }	
            }
        }

        /// <summary>
        /// Raises zoom by one 0.1 step while the factor is below 1.5. Errors from the browser are
        /// ignored.
        /// </summary>
        private void Font_Larger(object sender, RoutedEventArgs e)
        {
            try
            {
                if (webView2Win.browserTraslated.ZoomFactor < MAX_ZOOM)
                {
                    webView2Win.browserTraslated.ZoomFactor += DELTA_BROWSER_ZOOM;
                }
            }
            catch { /* ignored */ }
        }

        /// <summary>
        /// The new factor is computed first and applied only when it stays above 0.5, so each press
        /// either lowers the zoom by 0.1 or does nothing.
        /// </summary>
        private void Font_Smaller(object sender, RoutedEventArgs e)
        {
            double scale = webView2Win.browserTraslated.ZoomFactor - DELTA_BROWSER_ZOOM;
            try
            {
                if (scale > MIN_ZOOM)
                {
                    webView2Win.browserTraslated.ZoomFactor = scale;
                }
            }
            catch { /* ignored */ }
        }

        /// <summary>
        /// The speak button is enabled only when TTS supports the source language (a non-negative
        /// result) and the text box is not empty.
        /// </summary>
        private void CheckTtsSource(string langCode)
        {
            if (TTS.IsLangSupport(langCode) < 0)
            {
                btnSpeak.IsEnabled = false;
                return;
            }

            btnSpeak.IsEnabled = !string.IsNullOrEmpty(tbText.Text);
        }
        
        /// <summary>
        /// Stops both timers before the browser window closes, so no tick or reload reaches a
        /// disposed browser.
        /// </summary>
        private void DictionaryWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_TimerCheckInput.Stop();
            baiduWaitTimer.Stop();
            if (webView2Win != null)
            {
                // Null while the browser core is not (or could not be) initialised.
                if (webView2Win.browserTraslated.CoreWebView2 != null)
                    webView2Win.browserTraslated.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                // Setting the field to null lets the handlers that check webView2Win return early
                // after closing.
                webView2Win.Close();
                webView2Win = null;
            }
            
            // The Baidu events are attached through the type name, so they are detached here;
            // otherwise callbacks could still reach this closed window.
            Baidu.ForceStop();
            Baidu.UrlCallback -= Baidu_UrlCallback;
            Baidu.ErrorCallback -= Baidu_ErrorCallback;
        }

        /// <summary>
        /// Speaks the text in the source language; usage is tracked only when StartSpeak returns
        /// true.
        /// </summary>
        private void BtnSpeak_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbText.Text))
            {
                return;
            }
            if (TTS.StartSpeak(sourceLangCode, tbText.Text))
            {
                MatomoAnalytics.TrackTTS(SPEAK_AREA.Dictionary, sourceLangCode);
            }
        }

        /// <summary>
        /// Builds a UTF-8 page showing the input, HTML-encoded. For example, "a&lt;b" becomes
        /// "a&amp;lt;b".
        /// </summary>
        private string GenerateFakeResult()
        {
            return "<head>\n" +
            "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>\n" +
            "</head>\n" +
            "<body>" + "\n" +
            "<p>" + "\n" + WebUtility.HtmlEncode(tbText.Text) + "</p>\n" +
            "</body>\n";
        }

        /// <summary>
        /// Wraps plain translation text in a UTF-8 page with Arial text. Empty input returns null,
        /// which ShowResult treats as nothing to show.
        /// </summary>
        private static string WrapHtml(string resultText, bool isRTL)
        {
            if (string.IsNullOrEmpty(resultText))
            {
                return null;
            }

            // For a right-to-left target, the paragraph becomes <p class='p1' dir='rtl'>;
            // otherwise it has no dir attribute.
            string rtl = isRTL ? " dir='rtl'" : string.Empty;
            return "<head>" + "\n" +
                    "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>" + "\n" +
                    "<style>\n.p1 {font-family: 'Arial', sans-serif;}\n</style>" + "\n" +
                    "</head>" + "\n" +
                    "<body>" + "\n" +
                    "<p class='p1'" + rtl + ">" + WebUtility.HtmlEncode(resultText) + "</p>\n" +
                    "</body>\n";
        }

        /// <summary>
        /// Each search button passes the current text to the matching search method, which opens
        /// the site and records the search target.
        /// </summary>
        private void BtnSearchYoutube_OnClick(object sender, RoutedEventArgs e)
        {
            SearchYoutube(tbText.Text);
        }

        private void BtnSearchWiki_OnClick(object sender, RoutedEventArgs e)
        {
            SearchWiki(tbText.Text);
        }

        private void BtnSearchGoogle_OnClick(object sender, RoutedEventArgs e)
        {
            SearchGoogle(tbText.Text);
        }
        
        private void BtnSearchBaidu_OnClick(object sender, RoutedEventArgs e)
        {
            SearchBaidu(tbText.Text);
        }
        
        private void BtnSearchYouku_OnClick(object sender, RoutedEventArgs e)
        {
            SearchYouku(tbText.Text);
        }

        private void BtnSearchBdWiki_OnClick(object sender, RoutedEventArgs e)
        {
            SearchBaiduWiki(tbText.Text);
        }

        /// <summary>
        /// The keyword is percent-encoded and null becomes empty. For example, "ice cream" gives
        /// search?q=ice%20cream.
        /// </summary>
        private void SearchGoogle(string keyword)
        {
            string url = "https://www.google.com/search?q=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Google);
        }
        
        /// <summary>
        /// Always uses the English Wikipedia article path, whatever the source language.
        /// </summary>
        private void SearchWiki(string keyword)
        {
            string url = "https://en.wikipedia.org/wiki/" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Wiki);
        }

        private void SearchYoutube(string keyword)
        {
            string url = "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.YouTube);
        }

        private void SearchBaidu(string keyword)
        {
            string url = "https://www.baidu.com/s?wd=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Baidu);
        }

        private void SearchYouku(string keyword)
        {
            string url = "https://so.youku.com/search_video/q_" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Youku);
        }
        
        private void SearchBaiduWiki(string keyword)
        {
            string url = "https://baike.baidu.com/item/" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.BaiduBaike);
        }
        
        /// <summary>
        /// This window is passed to Utility.GoURL as the second argument.
        /// </summary>
        private void GoURL(string url)
        {
            Utility.GoURL(url, this);
        }

        /// <summary>
        /// Closing runs DictionaryWindow_OnClosing, which also closes the browser window.
        /// </summary>
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets the user drag the window from its title area; the location handler then moves the
        /// browser window along.
        /// </summary>
        private void TitleGrid_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Sets the word from outside. Blank text is ignored, and before the browser is ready the
        /// word is kept for BrowserTraslated_Loaded.
        /// </summary>
        public void SetWord(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            
            // Before the browser is ready, only the latest word is kept; each call replaces the
            // previous one.
            if (!browserReady)
            {
                initialWord = text;
                return;
            }
            
            // Writing the text box goes through the debounce path, so the lookup starts about one
            // second later.
            tbText.Text = text;
        }
        
        /// <summary>
        /// Changes the source language and repeats the lookup at once if the browser is ready.
        /// Passing the current code does nothing.
        /// </summary>
        public void SetSourceLanguage(string langCode)
        {
            if (langCode == sourceLangCode)
            {
                return;
            }

            sourceLangCode = langCode;
            // The tick runs even with empty text, in which case it only shows the empty page.
            if (browserReady)
            {
                TimerCheckInput_Tick(null, null);
            }
        }

        /// <summary>
        /// 字典視窗對圖片生成失敗重試時，可更被字典視窗本身的訊息覆蓋，但這邊最堪用
        /// 註: 字典視窗對隨身本身，其下方的圖片生成視窗用來作為重試後的失敗訊息顯示也不行，會被覆蓋
        /// </summary>
        public void SetWebviewVisible(Visibility isVisible)
        {
            // The browser is a separate window, so it is shown or hidden here directly. Before
            // load or after close, the call does nothing.
            if (webView2Win != null)
            {
                webView2Win.Visibility = isVisible;
            }
        }

        /// <summary>
        /// Keeps the browser window at the fixed offset over the grid whenever this window moves.
        /// </summary>
        private void DictionaryWindow_OnLocationChanged(object sender, EventArgs e)
        {
            if (webView2Win == null)
            {
                return;
            }
            
            webView2Win.Left = Left + BROWSER_X;
            webView2Win.Top = Top + BROWSER_Y;
        }

        /// <summary>
        /// Chooses the owner for message boxes: the browser window when it is visible, so the box
        /// appears in front of it; otherwise this window, or null before it has loaded.
        /// </summary>
        private Window FindOwner()
        {
            if (webView2Win != null && webView2Win.Visibility == Visibility.Visible)
            {
                return webView2Win;
            }

            return !IsLoaded ? null : this;
        }
    }
}
