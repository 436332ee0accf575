/*
 * Provides a scratch text window for pen input. Scanned text and hardware key presses arrive
 * through ClientManager_TextScanned and ClientManager_ButtonPressed, are run on the UI thread by
 * RunOnUi, and are edited into tbSourceText. While the translate toggle is on, each source edit
 * queues the trimmed text and restarts a one-second timer, and its tick translates only the newest
 * queued text with the engine chosen in cbEngine, showing the result in tbTargetText. Send types
 * the text, plus the translation when translating, into the window in MainWindow.ActiveWindow. The
 * chosen target language is kept in targetLangCode and the LastTrasnlateLang setting, which is
 * saved to disk on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;

namespace WpsGoWifi
{
    /// <summary>
    /// BufferWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BufferWindow : Window
    {
        // 跳转字号
        private const int MAX_FONT = 40;
        private const int MIN_FONT = 8;

        /// <summary>
        /// Set only in OnClosed, after the base close handling has run.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Stays zero until OnSourceInitialized reads the native window handle, so Handle reads
        /// zero before then.
        /// </summary>
        private nint myHandle = 0;
        public nint Handle { get { return myHandle; } }

        // 是否开启翻译
        private bool isTranslate;

        // 释词模式：
        private enum DictionaryMode
        {
            None,
            Click,
            Select
        }

        // 设置当前模式： None, Click, Select
        private const DictionaryMode dictionaryMode = DictionaryMode.None;

        // 记录原文的语种代码
        private string sourceLangCode;
        // 记录译文的语种代码
        private string targetLangCode;

        /// <summary>
        /// Debounce timer: TbSourceText_OnTextChanged stops and restarts it on every edit, and the
        /// tick handler stops it again, so one request is made per pause in typing.
        /// </summary>
        private readonly DispatcherTimer m_TimerCheckInput = new DispatcherTimer();
        private const int SEARCH_DELAY = 1000;                                       // 输入间隔一秒之后开始查询
        /// <summary>
        /// Every read or write of the queue is done under lock(textQueue); the tick uses only the
        /// last entry and discards the rest.
        /// </summary>
        private readonly Queue<string> textQueue = new Queue<string>();             // 请求翻译的文本队列
        private const int TRANSLATE_LENGTH = 960;                                   // 最大翻译字母数量

        /// <summary>
        /// Same list as cbTargetLang.ItemsSource, so these LangModel items are the ones
        /// SwitchSourceLanguage marks as selectable or not.
        /// </summary>
        private readonly List<LangModel> targetLangages;

        /// <summary>
        /// Order matters: SetLastLanguage sets the combo box selection, which runs
        /// CbTargetLang_OnSelectionChanged and fills targetLangCode; SwitchSourceLanguage runs last
        /// so it can mark the target entry matching the source as unselectable. A translation
        /// request raised during construction does nothing because the tick returns early while the
        /// window is not loaded.
        /// </summary>
        public BufferWindow(string sourceLangCode)
        {
            InitializeComponent();

            this.sourceLangCode = sourceLangCode;

            // 280 is the height without the translation pane; BtnTranslate_OnChecked grows it to
            // 560.
            roundedGrid.Height = 280;
            isTranslate = false;

            // 订阅播放TTS事件
            TTS.SpeakCompleted += TTS_SpeakCompleted;

            SourceInitialized += OnSourceInitialized;
            Closing += BufferWindow_Closing;

            m_TimerCheckInput.Tick += TimerCheckInput_Tick;
            m_TimerCheckInput.Interval = new TimeSpan(0, 0, 0, 0, SEARCH_DELAY);

            // Speak, send and clear start disabled; the text-changed handlers and TTS checks
            // enable them once there is text.
            btnSpeak1.IsEnabled = btnSpeak2.IsEnabled = btnSend1.IsEnabled = btnClear.IsEnabled = false;
            btnUndo1.Visibility = Visibility.Collapsed;

            // 目标语言 初始化
            cbTargetLang.ItemsSource = targetLangages = Languages.TargetTranslateLangs;

            // 强制加载必要组件, 开启 log
            var enableLog = Logger.GetLogLevel() >= LOG_LEVEL.LL_SUB_FUNC;
            GoogleTranslate.Init(enableLog);
            Baidu.Init(enableLog);

            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;

            CheckTtsSource(sourceLangCode);
            SetLastLanguage();

            // 初始化
            SwitchSourceLanguage(sourceLangCode);
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            WindowInteropHelper wih = new WindowInteropHelper(this);
            myHandle = wih.Handle;
            Console.WriteLine("Buffer window handle is " + myHandle.ToString());
        }

        // 扫描文本
        internal void ClientManager_TextScanned(string text)
        {
            // Pen input is ignored while this window owns any open window, as checked by
            // AllowPenEvent.
            if (!AllowPenEvent())
            {
                return;
            }

            if (string.IsNullOrEmpty(text)) return;

            // The edit runs on the UI thread through RunOnUi, which also catches and logs any
            // exception thrown inside it.
            RunOnUi(() =>
            {
                // 输入框已经是最大字符
                if (tbSourceText.Text.Length >= tbSourceText.MaxLength)
                {
                    MessageBox.Show(this, Properties.Resources.MsgScanTextTooLong, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                string insertText;
                int insertIndex;
                // 加上粘贴文本后会超出最大限制。对超出的部分进行截断处理
                // tbSourceText.SelectionLength - 为替换选中的文本操作, 需要将原始文本减去
                if (tbSourceText.Text.Length - tbSourceText.SelectionLength + text.Length > tbSourceText.MaxLength)
                {
                    insertIndex = tbSourceText.MaxLength;
                    insertText = text.Substring(0, tbSourceText.MaxLength - tbSourceText.Text.Length + tbSourceText.SelectionLength);
                }
                else
                {
                    // Otherwise the caret lands just after the inserted text.
                    insertIndex = tbSourceText.CaretIndex + text.Length;
                    insertText = text;
                }
                // 移除选定文本，插入精简文本串
                insertText = tbSourceText.Text.Remove(tbSourceText.CaretIndex, tbSourceText.SelectionLength).Insert(tbSourceText.CaretIndex, insertText);
                // 移除空字符
                insertText = insertText.Replace('\0', ' ');
                
                // Replacing Text raises TbSourceText_OnTextChanged, which queues a translation
                // when translating and warns if the box is now full.
                tbSourceText.Text = insertText;
                tbSourceText.CaretIndex = insertIndex;

                // 让插入光标能够显示
                var caretRect = tbSourceText.GetRectFromCharacterIndex(insertIndex);
                // Scrolling to the top of the caret rectangle keeps the new caret visible in a
                // long box.
                tbSourceText.ScrollToVerticalOffset(caretRect.Top);
                tbSourceText.Focus();
            });
        }

        // 功能按键
        internal void ClientManager_ButtonPressed(HardwareKeys hk)
        {
            if (!AllowPenEvent())
            {
                return;
            }

            // Only keys after Dot up to and including Redo pass; of those, only Enter, Space, Tab,
            // Undo and Redo set an action, and any other key leaves action null, which RunOnUi
            // ignores.
            if ((hk <= HardwareKeys.Dot) || (hk > HardwareKeys.Redo)) return;

            Action action = null;

            switch (hk)
            {
                case HardwareKeys.Enter:
                    // Newline is added as Environment.NewLine, and the caret moves past all of it.
                    action = () =>
                    {
                        var caretIndex = tbSourceText.CaretIndex + Environment.NewLine.Length;

                        tbSourceText.Text = tbSourceText.Text.Insert(tbSourceText.CaretIndex, Environment.NewLine);

                        tbSourceText.CaretIndex = caretIndex;
                        tbSourceText.Focus();
                    };

                    break;
                case HardwareKeys.Space:
                    action = () =>
                    {
                        // Space and Tab insert one character at the caret and move the caret one
                        // place on, following the same read-then-restore pattern as Enter.
                        var caretIndex = tbSourceText.CaretIndex + 1;

                        tbSourceText.Text = tbSourceText.Text.Insert(tbSourceText.CaretIndex, " ");

                        tbSourceText.CaretIndex = caretIndex;
                        tbSourceText.Focus();
                    };
                    break;
                case HardwareKeys.Tab:
                    action = () =>
                    {
                        var caretIndex = tbSourceText.CaretIndex + 1;

                        tbSourceText.Text = tbSourceText.Text.Insert(tbSourceText.CaretIndex, "\t");

                        tbSourceText.CaretIndex = caretIndex;
                        tbSourceText.Focus();
                    };
                    break;
                case HardwareKeys.Undo:
                    action = () =>
                    {
                        tbSourceText.Undo();
                        tbSourceText.Focus();
                    };
                    break;
                case HardwareKeys.Redo:
                    action = () =>
                    {
                        tbSourceText.Redo();
                        tbSourceText.Focus();
                    };
                    break;
            }

            // The action is built here and run through RunOnUi so the key event may arrive on any
            // thread.
            RunOnUi(action);
        }

        // 缓冲窗口开启/关闭翻译功能
        private void BtnTranslate_OnChecked(object sender, RoutedEventArgs e)
        {
            // Turning translation on grows the window, sets the result box direction for the
            // current target language and translates the current text at once instead of waiting
            // for the timer.
            roundedGrid.Height = 560;
            isTranslate = true;

            // MATOMO
            MatomoAnalytics.TrackOP(WPS_OP.TranslateMode);

            if (Languages.IsRTL(targetLangCode))
            {
                tbTargetText.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                tbTargetText.FlowDirection = FlowDirection.LeftToRight;
            }

            // 立即提交翻译请求
            var text = tbSourceText.Text.Trim();
            if (!string.IsNullOrWhiteSpace(text))
            {
                // The queue is replaced by just the current text so older queued edits are not
                // translated.
                lock (textQueue)
                {
                    textQueue.Clear();
                    textQueue.Enqueue(text);
                }
            }
            // With a blank source the queue is left as it is, so the tick translates whatever was
            // queued last, or clears the result box when nothing is queued.
            TimerCheckInput_Tick(null, null);
        }

        private void BtnTranslate_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Only shrinks the window and stops new requests; the existing translation stays in
            // tbTargetText.
            roundedGrid.Height = 280;
            isTranslate = false;
        }

        private void BtnClear_OnClick(object sender, RoutedEventArgs e)
        {
            // Clearing raises both text-changed handlers, which disable the send, clear and speak
            // buttons.
            tbSourceText.Clear();
            tbTargetText.Clear();
        }

        private void BtnSend1_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbSourceText.Text))
            {
                return;
            }

            var sendText = tbSourceText.Text;
            if (isTranslate)
            {
                // When translating, the sent text is the source, a '\n', then the translation; for
                // example "hello" and "hola" become "hello\nhola".
                sendText += '\n' + tbTargetText.Text;
            }

            // Clearing first raises TbSourceText_OnTextChanged, which leaves button visibility
            // alone for an empty box, so the swap below to show Undo is kept.
            tbSourceText.Clear();
            tbTargetText.Clear();

            btnSend1.Visibility = Visibility.Collapsed;
            btnUndo1.Visibility = Visibility.Visible;
            SendTextToWindow(sendText);
        }

        private void BtnUndo1_OnClick(object sender, RoutedEventArgs e)
        {
            // Undo restores the text cleared by BtnSend1_OnClick; the resulting non-blank text
            // change also switches the buttons back.
            tbSourceText.Undo();
            btnUndo1.Visibility = Visibility.Collapsed;
            btnSend1.Visibility = Visibility.Visible;
        }

        // 播放原文
        private void BtnSpeak1_OnClick(object sender, RoutedEventArgs e)
        {
            // The buttons swap to Stop only when StartSpeak reports success; TTS_SpeakCompleted or
            // a Stop click swaps them back.
            if (TTS.StartSpeak(sourceLangCode, tbSourceText.Text))
            {
                btnSpeak1.Visibility = Visibility.Collapsed;
                btnStopSpeak1.Visibility = Visibility.Visible;
                MatomoAnalytics.TrackTTS(SPEAK_AREA.Buffer, sourceLangCode);
            }
        }

        // 播放译文
        private void BtnSpeak2_OnClick(object sender, RoutedEventArgs e)
        {
            if (TTS.StartSpeak(targetLangCode, tbTargetText.Text))
            {
                btnSpeak2.Visibility = Visibility.Collapsed;
                btnStopSpeak2.Visibility = Visibility.Visible;
                MatomoAnalytics.TrackTTS(SPEAK_AREA.TranslationTarget, targetLangCode);
            }
        }

        private void BtnStopSpeak1_OnClick(object sender, RoutedEventArgs e)
        {
            // RestoreTtsButtons resets both button pairs, so either Stop button restores both
            // speak areas.
            TTS.StopSpeak();
            RestoreTtsButtons();
        }

        private void BtnStopSpeak2_OnClick(object sender, RoutedEventArgs e)
        {
            TTS.StopSpeak();
            RestoreTtsButtons();
        }

        // 增大原文字号
        private void FontSizer_OnLarger(object sender, RoutedEventArgs e)
        {
            // Source and target font sizes move together in steps of 2 within MIN_FONT and
            // MAX_FONT; for example 38 becomes 40, and at 40 a further click does nothing.
            if (tbSourceText.FontSize < MAX_FONT)
            {
                tbTargetText.FontSize = tbSourceText.FontSize += 2;
            }
        }

        // 减小原文字号 
        private void FontSizer_OnSmaller(object sender, RoutedEventArgs e)
        {
            if (tbSourceText.FontSize > MIN_FONT)
            {
                tbTargetText.FontSize = tbSourceText.FontSize -= 2;
            }
        }

        // 加载上次的目标语言
        private void SetLastLanguage()
        {
            string langCode = Properties.Settings.Default.LastTrasnlateLang;
            // With no saved language, the UI culture picks one: zh-CN stays zh-CN, any other
            // Chinese culture such as zh-HK maps to zh-TW, English maps to es, and other cultures
            // use their two-letter code.
            if (string.IsNullOrEmpty(langCode) == true)
            {
                langCode = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                if (langCode == "zh")   //  如果操作系统的语言是中文，加载不同中文
                {
                    if (System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN")
                    {
                        langCode = "zh-CN";     // 简体中文
                    }
                    else
                    {
                        langCode = "zh-TW";     // 繁体中文
                    }
                }
                else if (langCode == "en")
                {
                    langCode = "es";
                }
            }

            // If no LangModel matches, the first entry is selected and the setting is not written
            // here; the selection change then stores that entry's code instead.
            int index = 0;

            for (int i = 0; i < cbTargetLang.Items.Count; i++)
            {
                var item = cbTargetLang.Items[i] as LangModel;
                if (item == null) continue;

                if (item.LanguageCode == langCode)
                {
                    index = i;
                    Properties.Settings.Default.LastTrasnlateLang = langCode;
                    break;
                }
            }

            // When the index changes, this raises CbTargetLang_OnSelectionChanged, which sets
            // targetLangCode.
            cbTargetLang.SelectedIndex = index;
        }

        // 切换语言
        private void CbTargetLang_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps targetLangCode and the in-memory setting in step with the selection; the
            // setting reaches disk only in BufferWindow_Closing.
            if (cbTargetLang.SelectedItem is LangModel item)
            {
                Properties.Settings.Default.LastTrasnlateLang = targetLangCode = item.LanguageCode;
                // tbTargetText is checked for null because this handler can run before that
                // element is assigned.
                if (tbTargetText != null)
                {
                    if (Languages.IsRTL(targetLangCode))
                    {
                        tbTargetText.FlowDirection = FlowDirection.RightToLeft;
                    }
                    else
                    {
                        tbTargetText.FlowDirection = FlowDirection.LeftToRight;
                    }
                }

                CheckTtsTarget(targetLangCode);     // TTS功能校验

                // 切换语言之后重新请求翻译
                var text = tbSourceText.Text.Trim();
                if (string.IsNullOrEmpty(text) == false)
                {
                    // A language change queues the text even when translation is off; the tick
                    // then returns early without translating or clearing the queue.
                    lock (textQueue) { textQueue.Enqueue(text); }
                    TimerCheckInput_Tick(null, null);
                }
            }
        }

        private void TbTargetText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            btnSpeak2.IsEnabled = !string.IsNullOrEmpty(tbTargetText.Text);
        }

        private void TbSourceText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckTtsSource(sourceLangCode);     // TTS功能校验

            var text = tbSourceText.Text.Trim();
            var state = !string.IsNullOrWhiteSpace(text);
            // Send and Clear need non-blank text; whitespace-only text counts as empty.
            btnSend1.IsEnabled = btnClear.IsEnabled = state;

            if (state)
            {
                btnSend1.Visibility = Visibility.Visible;
                btnUndo1.Visibility = Visibility.Collapsed;
            }
            else
            {
                // A blank source also blanks the translation.
                tbTargetText.Text = string.Empty;
            }
            // The warning shows whenever an edit leaves the box at MaxLength, including after
            // ClientManager_TextScanned truncated a scan.
            if (tbSourceText.Text.Length >= tbSourceText.MaxLength)
            {
                MessageBox.Show(this, Properties.Resources.MsgScanTextTooLong, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            if (false == isTranslate) return;

            // Restarting on every edit is the debounce: with edits 300 ms apart the timer never
            // reaches its one-second interval, and it fires once, one second after the last edit.
            m_TimerCheckInput.Stop();
            if (state)
            {
                lock (textQueue) { textQueue.Enqueue(text); }
                m_TimerCheckInput.Start();
            }
        }

        // 请求翻译
        private void TimerCheckInput_Tick(object sender, EventArgs e)
        {
            // Stopped first because this method is also called directly, and a still-running timer
            // would fire a second request.
            m_TimerCheckInput.Stop();

            // Calls made before the window is loaded, such as the selection change during
            // construction, do nothing and leave the queue untouched.
            if (false == IsLoaded) return;
            if (false == isTranslate) return;

            string text;
            // Only the newest queued text is translated; intermediate texts are dropped by the
            // Clear.
            lock (textQueue) { text = textQueue.LastOrDefault(); textQueue.Clear(); }

            // 检查队列是否为空
            if (string.IsNullOrEmpty(text))
            {
                progressBar.Visibility = Visibility.Hidden;
                tbTargetText.Text = string.Empty;
                return;
            }

            // 禁用部分控件，翻译期间阻止用户操作
            EnableControl(false);

            // 请求翻译引擎进行翻译
            if (cbEngine.SelectedIndex == 0)
            {
                // 谷歌翻译
                Result rt = GoogleTranslate.TranslateContext(GoogleTranslate.GetPPTranslateId(sourceLangCode), GoogleTranslate.GetPPTranslateId(targetLangCode), GoogleTranslate.GetUiLangId(System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower()), text, out string translateResult, out string alternativeResult);
                // Branch order matters: the network and WebView2 codes are matched first, then any
                // code at or above VW2ERROR_VERSION_ERROR, and only then an empty result; each
                // failure passes null to ShowResult, which clears the result box and re-enables
                // the controls.
                if (rt == Result.PPTRANSLATION_ERROR_FAIL || rt == Result.PPTRANSLATION_ERROR_NETUNAVAILABLE || rt == Result.VW2ERROR_WEB_ERROR_STATUS_DISCONNECTED)
                {
                    // 网络不可用
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnTranslate, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (rt == Result.VW2ERROR_FAILED_TO_CREATE_WW_CONTROLLER || rt == Result.VW2ERROR_FAILED_TO_CREATE_WW_ENVIRONMENT || rt == Result.VW2ERROR_NOT_FOUND_MSEDGE_BROWSER)
                {
                    // webview2 组件缺失错误
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgWebviewNotFound, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (rt >= Result.VW2ERROR_VERSION_ERROR)
                {
                    // webview2 组件版本过低错误
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgWebviewTooLow, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (rt == Result.PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE || string.IsNullOrEmpty(translateResult))
                {
                    // 翻译错误或未翻译
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgUnsupportedTranslation, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    ShowResult(translateResult, Properties.Resources.CopyrightGoogle);
                    // Usage is tracked only for a successful translation.
                    MatomoAnalytics.TrackDict(WPS_OP.Translate, WPS_DICT_TYPE.Google, sourceLangCode, targetLangCode);
                }
            }
            else if (cbEngine.SelectedIndex == 1)
            {
                // 百度翻译
                int res = Baidu.Translate(Baidu.GetBaiduTranslateId(sourceLangCode), Baidu.GetBaiduTranslateId(targetLangCode), text, out string localResult);
                // Baidu codes map to messages: 4, or 0 with an empty result, shows the unsupported
                // message, 100 to 102 the WebView-missing one, 103 and above the version one, and
                // any other non-zero code the internet one; only 0 with text shows a result.
                if (res == 4)
                {
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgUnsupportedTranslation, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (res == 102 || res == 101 || res == 100)
                {
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgWebviewNotFound, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (res >= 103)
                {
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgWebviewTooLow, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (res != 0)
                {
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnTranslate, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (string.IsNullOrEmpty(localResult))
                {
                    ShowResult(null, null);
                    MessageBox.Show(this, Properties.Resources.MsgUnsupportedTranslation, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    ShowResult(localResult, Properties.Resources.CopyrightBaidu);
                    MatomoAnalytics.TrackDict(WPS_OP.Translate, WPS_DICT_TYPE.Baidu, sourceLangCode, targetLangCode);
                }
            }

            // Runs after ShowResult so the target speak button reflects the new result text.
            CheckTtsTarget(targetLangCode);
        }

        // 发送到WPS，需要独占写
        private static bool SendTextToWindow(string text)
        {
            // 如果翻译区有内容，需要翻译后一起发送
            if (string.IsNullOrEmpty(text))
            {
                // Returns true for empty text without sending, false when no target window is
                // recorded, and otherwise whether SetForegroundWindow succeeded; the send is
                // tracked in analytics either way.
                return true;
            }

            if (MainWindow.ActiveWindow == IntPtr.Zero)
            {
                return false;
            }

            var res = Win32.SetForegroundWindow(MainWindow.ActiveWindow);
            if (res)
            {
                // 如果SetForegroundWindow失败，当前输入窗口不再缓冲窗口的上一个窗口中
                TextSender.SendWord(text);
            }
            MatomoAnalytics.TrackOP(WPS_OP.SendTextToApp);

            return res;
        }

        private void ShowResult(string resultText, string copyright)
        {
            // Every translation outcome ends here, and this is what re-enables the controls
            // disabled by EnableControl(false) in the tick.
            tbTargetText.Text = resultText;
            lbCopyright.Content = copyright;

            EnableControl(true);
        }

        private void EnableControl(bool isEnabled)
        {
            // The pickers are disabled and the source box made read-only while a request runs,
            // with the progress bar shown until ShowResult calls this with true.
            cbTargetLang.IsEnabled = cbEngine.IsEnabled = isEnabled;
            tbSourceText.IsReadOnly = !isEnabled;

            progressBar.Visibility = isEnabled ? Visibility.Collapsed : Visibility.Visible;
        }


        // (1) Check TTS for source language, 短时间检查，不需要访问服务器
        private void CheckTtsSource(string langCode)
        {
            // 检索语言索引
            int index = TTS.IsLangSupport(langCode);
            // A negative index from IsLangSupport means the language has no TTS, so the button
            // stays off whatever the text; otherwise it is on only when the box has text.
            if (index < 0)
            {
                btnSpeak1.IsEnabled = false;
                return;
            }

            btnSpeak1.IsEnabled = string.IsNullOrEmpty(tbSourceText?.Text) == false;
        }

        // (2) Check TTS for target language
        private void CheckTtsTarget(string langCode)
        {
            // Same rule as CheckTtsSource, applied to the translation box and btnSpeak2.
            int index = TTS.IsLangSupport(langCode);
            if (index < 0)
            {
                btnSpeak2.IsEnabled = false;
                return;
            }

            btnSpeak2.IsEnabled = string.IsNullOrEmpty(tbTargetText?.Text) == false;
        }

        private void TTS_SpeakCompleted(object sender, EventArgs e)
        {
            // RunOnUi lets the buttons be reset whichever thread raises the event.
            RunOnUi(RestoreTtsButtons);
        }

        private void RestoreTtsButtons()
        {
            // Both button pairs are reset together, whichever area was speaking, then re-checked
            // against language support and text.
            btnStopSpeak1.Visibility = btnStopSpeak2.Visibility = Visibility.Collapsed;
            btnSpeak1.Visibility = btnSpeak2.Visibility = Visibility.Visible;

            CheckTtsSource(sourceLangCode);
            CheckTtsTarget(targetLangCode);
        }

        private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            Close();
        }

        // 关闭窗口的时候，保存当前翻译语言
        private void BufferWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Writes the target code and saves settings to disk, so SetLastLanguage picks it up
            // when the window is next created.
            Properties.Settings.Default.LastTrasnlateLang = targetLangCode;
            Properties.Settings.Default.Save();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsClosed = true;
            // Unsubscribing stops TTS and GlobalEvent from calling into this closed window.
            TTS.SpeakCompleted -= TTS_SpeakCompleted;
            GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
        }

        private void BufferWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void RunOnUi(Action action)
        {
            if (action == null) return;
            try
            {
                // Runs synchronously: directly on the UI thread, otherwise through
                // Dispatcher.Invoke, which waits for completion; exceptions go to the console and
                // log and are not rethrown.
                if (this.Dispatcher.CheckAccess())
                {
                    action.Invoke();
                }
                else
                {
                    this.Dispatcher.Invoke(action);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine ("RunOnUi() error: " + ex);
                Logger.WriteLog("BufferWindow", LOG_LEVEL.LL_SUB_FUNC, "RunOnUi() error: " + ex.Message);
            }
            
        }

        // 有多个副窗口的时候禁用写入
        private bool AllowPenEvent()
        {
            bool isAllow = true;
            // OwnedWindows is read on the UI thread through a synchronous Invoke, so isAllow is
            // final before it is returned.
            Action action = () =>
            {
                // A single owned window is enough to block pen input.
                if (this.OwnedWindows.Count > 0)
                {
                    isAllow = false;
                }
            };
            // 在UI线程上，执行方法
            if (this.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.Dispatcher.Invoke(action);
            }
            return isAllow;
        }

        // 切换原文语言
        public void SwitchSourceLanguage(string langCode)
        {
            // Stored first because the tick reads sourceLangCode when it runs, so re-queued text
            // is translated from the new language.
            sourceLangCode = langCode;
            if (true == isTranslate)
            {
                // Re-queues the current text and restarts the timer, but only while translating
                // and visible.
                if (Visibility.Visible == this.Visibility)
                {
                    TbSourceText_OnTextChanged(null, null);
                }
            }

            CheckTtsSource(langCode);

            if (Languages.IsRTL(langCode))
            {
                tbSourceText.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                tbSourceText.FlowDirection = FlowDirection.LeftToRight;
            }

            // 禁用译文列表中与原文相同的选项
            foreach (LangModel item in cbTargetLang.Items)
            {
                // The entry equal to the new source is made unselectable and all others selectable
                // again, so switching sources releases the previous one.
                if (item.LanguageCode == langCode)
                {
                    item.IsSelectable = false;
                    continue;
                }

                item.IsSelectable = true;
            }
        }

        public void ShowDictWin(Visibility visibility)
        {
            // Only refreshes both speak buttons against the current languages and text.
            CheckTtsSource(sourceLangCode);
            CheckTtsTarget(targetLangCode);
        }
    }
}
