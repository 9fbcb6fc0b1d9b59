/*
 * Shows a page from a URL in a window, using a WebView2 control when the runtime is available and
 * a legacy WebBrowser control otherwise, or when WebView2 fails to start. After each page load, a
 * script reads a JSON list of status messages from the page, and that list becomes a popup menu
 * whose items run a page script with the item's Id. Script requests made before any control has
 * loaded a page wait in a PendingScriptQueue and are replayed when a load handler calls Attach.
 * SetUrl must be called before the window loads, because both browser paths build a Uri from
 * GetUrl.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Shell
{
    public sealed partial class BrowserWindow2 : Window
    {
        #region app

        /// <summary>
        /// It is attached only after the first page load completes, so menu clicks and reloads
        /// issued earlier wait here instead of being lost.
        /// </summary>
        private readonly PendingScriptQueue pendingScripts = new PendingScriptQueue();
        /// <summary>
        /// Set when WebView2 is created and cleared again if its initialization fails, after which
        /// webBrowser is created instead.
        /// </summary>
        private Microsoft.Web.WebView2.Wpf.WebView2? webView;
        private WebBrowser? webBrowser;

        public BrowserWindow2()
        {
            InitializeComponent();
        }

        private string url;
        public string GetUrl() => this.url;
        public void SetUrl(string a) => this.url = a;

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            HelpAwareWindowChrome.ApplyChromeToWindow(this);
            if (WebView2Availability.IsAvailable())
                this.InitializeWebView();
            else
                this.InitializeLegacyBrowser();
        }

        private void OnOpenExternalClick(object sender, RoutedEventArgs args)
        {
            ExternalLauncher.TryOpenUrl(this.GetUrl(), false);
        }

        private void InitializeWebView()
        {
            // The WebView2 profile folder under local application data; its name comes from the
            // string table.
            var dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.Lookup(-274448096));
            // Becomes true only if the folder exists or is created without an exception; otherwise
            // WebView2 keeps its default user data folder.
            var tryCreateDirectory = false;
            try
            {
                if (!System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);
                tryCreateDirectory = true;
            }
            catch { }

            var webView2 = new Microsoft.Web.WebView2.Wpf.WebView2
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // CreationProperties must be set before Source is assigned below, because assigning
            // Source is what starts initialization here.
            if (tryCreateDirectory)
                webView2.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties { UserDataFolder = dir };
            this.contentGrid.Children.Add(webView2);
            this.webView = webView2;

            webView2.CoreWebView2InitializationCompleted += (o, e) =>
            {
                if (e.InitializationException != null)
                {
                    // An UnauthorizedAccessException switches to the legacy browser silently; any
                    // other exception is shown in a message box first.
                    if ((e.InitializationException is UnauthorizedAccessException) == false)
                    {
                        var message = e.InitializationException.ToString();
                        MessageBoxHelper.Show(null, StringTable.Lookup(-274446694) + message + StringTable.Lookup(-274446680));
                    }
                    this.contentGrid.Children.Remove(webView2);
                    this.webView = null;
                    this.InitializeLegacyBrowser();
                    return;
                }
                if (e.IsSuccess)
                {
                    var webView = this.webView;
                    if (webView != null)
                    {
                        webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                        webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                        webView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                        webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                        webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;

                        // This handler runs after every navigation, so the menu is rebuilt and
                        // Attach repeated for each page; a repeated Attach finds the queue already
                        // empty.
                        webView.CoreWebView2.NavigationCompleted += (sender, args) =>
                        {
                            // The async lambda is queued on the dispatcher so the script call and
                            // the menu update run on the UI thread.
                            this.Dispatcher.BeginInvoke(new Func<Task>(async () =>
                            {
                                var json = await this.webView.ExecuteScriptAsync(StringTable.Lookup(-274446757));
                                this.BuildMenu(json);
                                this.pendingScripts.Attach(webView2);
                            }));
                        };
                    }
                }
            };

            webView2.Source = new Uri(this.GetUrl());
        }

        private void BuildMenu(string j)
        {
            // The button stays hidden unless the whole list parses and the menu is built; bad
            // JSON, or a JSON null that makes the loop throw, is swallowed.
            this.menuButton.Visibility = Visibility.Hidden;
            try
            {
                var items = Newtonsoft.Json.JsonConvert.DeserializeObject<StatusMessage[]>(j);
                var contextMenu = new ContextMenu();
                foreach (var item in items)
                {
                    // Compares Level with three string-table values: the first adds no prefix, the
                    // second and third each add their own prefix, and any other level adds a
                    // fourth default prefix.
                    var s = item.Level == StringTable.Lookup(-274448034) ? string.Empty : item.Level == StringTable.Lookup(-274448059) ? StringTable.Lookup(-274408991) : item.Level == StringTable.Lookup(-274448052) ? StringTable.Lookup(-274444636) : StringTable.Lookup(-274448005);
                    var n = s + item.Text;
                    var i = new MenuItem { Header = n };
                    i.Click += (o, e) => this.RunScriptOnPage(item.Id);
                    contextMenu.Items.Add(i);
                }
                this.menuButton.PopupMenu = contextMenu;
                this.menuButton.Visibility = Visibility.Visible;
            }
            catch { }
        }

        private void InitializeLegacyBrowser()
        {
            var webBrowser = new WebBrowser
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            this.contentGrid.Children.Add(webBrowser);
            this.webBrowser = webBrowser;

            webBrowser.LoadCompleted += (o, e) =>
            {
                // The menu is built only when the script returns a non-empty string, but Attach
                // runs in every case so queued scripts still execute.
                var json = webBrowser.InvokeScript(StringTable.Lookup(-274448121)) as string;
                if (json != null && json != string.Empty)
                    this.BuildMenu(json);
                this.pendingScripts.Attach(webBrowser);
            };
            webBrowser.Source = new Uri(this.GetUrl());
        }

        /// <summary>
        /// Only one control is disposed, and WebView2 is checked first.
        /// </summary>
        private void OnClosed(object? sender, EventArgs args)
        {
            var ww2 = this.webView;
            if (ww2 != null)
            { ww2.Dispose(); return; }
            var wb = this.webBrowser;
            if (wb != null)
            { wb.Dispose(); return; }
        }
        #endregion

        private void OnReloadClick(object sender, RoutedEventArgs args)
        {
            // Supplies one reload script per control kind; the WebView2 task is started but not
            // awaited.
            this.RunScript(w => w.InvokeScript(StringTable.Lookup(-274446391)), w => w.ExecuteScriptAsync(StringTable.Lookup(-274446364)));
        }

        private void RunScript(Action<WebBrowser>? wa, Action<Microsoft.Web.WebView2.Wpf.WebView2>? w2a)
        {
            // Wraps both actions so that a null action does nothing once it is invoked.
            this.pendingScripts.RunOrQueue((w => wa?.Invoke(w), w => w2a?.Invoke(w)));
        }

        /// <summary>
        /// Activation is posted to the dispatcher rather than run at once. On WebView2, the id is
        /// JSON-serialized between two script fragments, so an id such as a"b enters the script as
        /// the quoted literal "a\"b". The legacy path passes the id as a function argument instead.
        /// </summary>
        public void RunScriptOnPage(string id)
        {
            this.Dispatcher.BeginInvoke(new Action(() => this.Activate()));
            this.RunScript(w => w.InvokeScript(StringTable.Lookup(-274446817), id),
                w => this.Dispatcher.BeginInvoke(new Func<Task>(async () => await w.ExecuteScriptAsync(StringTable.Lookup(-274446794) + Newtonsoft.Json.JsonConvert.SerializeObject(id) + StringTable.Lookup(-274446804)))));
        }

        /// <summary>
        /// Holds pairs of actions, one per control kind, so each request can run on whichever
        /// control ends up attached.
        /// </summary>
        private sealed class PendingScriptQueue
        {
            private WebBrowser? attachedBrowser;
            private Microsoft.Web.WebView2.Wpf.WebView2? attachedWebView;

            private readonly List<(Action<WebBrowser>, Action<Microsoft.Web.WebView2.Wpf.WebView2>)> pending = new List<(Action<WebBrowser>, Action<Microsoft.Web.WebView2.Wpf.WebView2>)>();
            public void RunOrQueue((Action<WebBrowser>, Action<Microsoft.Web.WebView2.Wpf.WebView2>) r)
            {
                // If both controls have been attached, the legacy browser is preferred.
                var wb = this.attachedBrowser;
                if (wb != null)
                { r.Item1(wb); return; }
                var ww2 = this.attachedWebView;
                if (ww2 != null)
                { r.Item2(ww2); return; }
                this.pending.Add(r);
            }
            public void Attach(WebBrowser wb)
            {
                this.attachedBrowser = wb;
                // Queued requests are replayed in the order they were added, and the queue is then
                // cleared so none runs twice.
                foreach (var r in this.pending)
                {
                    r.Item1(wb);
                }
                this.pending.Clear();
            }
            public void Attach(Microsoft.Web.WebView2.Wpf.WebView2 ww2)
            {
                this.attachedWebView = ww2;
                foreach (var r in this.pending)
                {
                    r.Item2(ww2);
                }
                this.pending.Clear();
            }
        }
    }
}
