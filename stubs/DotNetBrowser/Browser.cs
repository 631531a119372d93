// Stands in for DotNetBrowser (the Chromium renderer): nothing is fetched or drawn; tests and the Revit host play the page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using DotNetBrowser.Events;

namespace DotNetBrowser
{
    /// <summary>Makes browsers.</summary>
    public static class BrowserFactory
    {
        /// <summary>A new browser in the shared default context.</summary>
        public static Browser Create()
        {
            return new Browser();
        }
    }

    /// <summary>A page-less browser: loads set the address and raise the events; tests and the host play the page.</summary>
    public class Browser : IDisposable
    {
        private readonly Dictionary<string, BrowserFunction> m_registered = new Dictionary<string, BrowserFunction>();
        private JSObject m_window = new JSObject();
        private System.Windows.Forms.Timer m_loadTimer;
        private bool m_disposed;

        /// <summary>Creates a browser in the shared default context.</summary>
        public Browser()
        {
            URL = "about:blank";
            Context = BrowserContext.DefaultContext;
            Scripts = new List<string>();
            Loads = new List<LoadURLParams>();
        }

        /// <summary>Host side: raised for every browser at each load asked for (sender: the browser).</summary>
        public static event EventHandler<LoadURLParams> LoadAsked;

        /// <summary>Host side: raised for every browser at each script the add-in runs on its page (sender: the browser).</summary>
        public static event EventHandler<string> ScriptRun;

        /// <summary>Raised once per load, when it finishes.</summary>
        public event EventHandler<StatusEventArgs> StatusChangedEvent;

        /// <summary>Raised once per load, after <see cref="StatusChangedEvent"/>, for the main frame.</summary>
        public event EventHandler<FinishLoadingEventArgs> FinishLoadingFrameEvent;

        /// <summary>The current address.</summary>
        public string URL { get; private set; }

        /// <summary>The context (network service, cache, cookies) this browser shares with others.</summary>
        public BrowserContext Context { get; private set; }

        /// <summary>The context's cache.</summary>
        public CacheStorage CacheStorage
        {
            get { return Context.CacheStorage; }
        }

        /// <summary>The context's cookies.</summary>
        public CookieStorage CookieStorage
        {
            get { return Context.CookieStorage; }
        }

        /// <summary>The permission handler; the stand-in asks it nothing.</summary>
        public object PermissionHandler { get; set; }

        /// <summary>Test side: every script the add-in ran, in order.</summary>
        public List<string> Scripts { get; private set; }

        /// <summary>Test side: every load asked for, in order (post data and headers included).</summary>
        public List<LoadURLParams> Loads { get; private set; }

        /// <summary>Page side: true from a load asked for until its events have been raised.</summary>
        public bool Loading { get; private set; }

        /// <summary>Loads an address with a GET.</summary>
        public void LoadURL(string url)
        {
            LoadURL(new LoadURLParams(url, null, null));
        }

        /// <summary>Loads an address: it is set at once, the events follow from the message loop.</summary>
        public void LoadURL(LoadURLParams loadParams)
        {
            Loads.Add(loadParams);
            URL = loadParams.URL;
            LoadAsked?.Invoke(this, loadParams);
            if (m_disposed)
            {
                return;
            }

            if (m_loadTimer == null)
            {
                m_loadTimer = new System.Windows.Forms.Timer { Interval = 10 };
                m_loadTimer.Tick += LoadTimer_Tick;
            }

            Loading = true;
            m_loadTimer.Stop();
            m_loadTimer.Start();
        }

        private void LoadTimer_Tick(object sender, EventArgs e)
        {
            m_loadTimer.Stop();
            if (m_disposed)
            {
                return;
            }

            // A new page has a new window: properties the add-in set on the old one are gone.
            m_window = new JSObject();
            Loading = false;
            var url = URL;
            StatusChangedEvent?.Invoke(this, new StatusEventArgs(url));
            FinishLoadingFrameEvent?.Invoke(this, new FinishLoadingEventArgs(url));
        }

        /// <summary>A plain page made from the current address.</summary>
        public string GetHTML()
        {
            var url = WebUtility.HtmlEncode(URL);
            return "<html><head></head><body>" + url + "</body></html>";
        }

        /// <summary>Records the script; nothing runs it.</summary>
        public void ExecuteJavaScript(string javaScript)
        {
            Scripts.Add(javaScript);
            ScriptRun?.Invoke(this, javaScript);
        }

        /// <summary>Records the script; "window" gives the page's window object, anything else undefined.</summary>
        public JSValue ExecuteJavaScriptAndReturnValue(string javaScript)
        {
            Scripts.Add(javaScript);
            ScriptRun?.Invoke(this, javaScript);
            return javaScript?.Trim().TrimEnd(';') == "window" ? m_window : JSValue.Undefined;
        }

        /// <summary>Makes a global function that survives page loads.</summary>
        public void RegisterFunction(string functionName, BrowserFunction function)
        {
            m_registered[functionName] = function;
        }

        /// <summary>Test side: true when page script could call <paramref name="name"/> now.</summary>
        public bool HasFunction(string name)
        {
            return Find(name) != null;
        }

        /// <summary>
        /// Test side: calls <paramref name="name"/> as page script would. Arguments may be JSValue,
        /// string, bool, a number or null. Throws when no such function exists (ReferenceError).
        /// </summary>
        public JSValue CallFunction(string name, params object[] args)
        {
            var function = Find(name);
            if (function == null)
            {
                throw new InvalidOperationException("ReferenceError: " + name + " is not defined");
            }

            return function.invoke(Array.ConvertAll(args ?? new object[] { null }, JSValue.From));
        }

        private BrowserFunction Find(string name)
        {
            BrowserFunction function;
            if (m_window.TryGetProperty(name, out object value) && (function = value as BrowserFunction) != null)
            {
                return function;
            }

            return m_registered.TryGetValue(name, out function) ? function : null;
        }

        /// <summary>Ends the browser: pending load events are dropped; scripts and loads stay readable.</summary>
        public void Dispose()
        {
            m_disposed = true;
            if (m_loadTimer != null)
            {
                m_loadTimer.Stop();
                m_loadTimer.Dispose();
            }
        }
    }

    /// <summary>What browsers of one profile share.</summary>
    public class BrowserContext
    {
        /// <summary>The context of every browser from <see cref="BrowserFactory.Create"/>.</summary>
        public static readonly BrowserContext DefaultContext = new BrowserContext();

        /// <summary>The network service.</summary>
        public NetworkService NetworkService { get; } = new NetworkService();

        /// <summary>The cache.</summary>
        public CacheStorage CacheStorage { get; } = new CacheStorage();

        /// <summary>The cookies.</summary>
        public CookieStorage CookieStorage { get; } = new CookieStorage();
    }

    /// <summary>Holds the network delegate; the stand-in sends no requests through it.</summary>
    public class NetworkService
    {
        /// <summary>The delegate requests would pass through.</summary>
        public DefaultNetworkDelegate NetworkDelegate { get; set; }
    }

    /// <summary>Base of network delegates; it has nothing to override here.</summary>
    public class DefaultNetworkDelegate
    {
    }

    /// <summary>The (empty) cache.</summary>
    public class CacheStorage
    {
        /// <summary>Test side: how often <see cref="ClearCache"/> ran.</summary>
        public int ClearCount { get; private set; }

        /// <summary>Clears the cache.</summary>
        public void ClearCache()
        {
            ClearCount++;
        }
    }

    /// <summary>The (empty) cookie jar.</summary>
    public class CookieStorage
    {
        /// <summary>Test side: how often <see cref="DeleteAll"/> ran.</summary>
        public int DeleteAllCount { get; private set; }

        /// <summary>Deletes all cookies; gives how many there were (none).</summary>
        public int DeleteAll()
        {
            DeleteAllCount++;
            return 0;
        }
    }

    /// <summary>A load with post data and extra headers.</summary>
    public class LoadURLParams
    {
        /// <summary>Makes the parameters of a load.</summary>
        public LoadURLParams(string url, string postData, string httpHeaders)
        {
            URL = url;
            PostData = postData;
            HttpHeaders = httpHeaders;
        }

        /// <summary>The address.</summary>
        public string URL { get; private set; }

        /// <summary>The posted body, or null for a GET.</summary>
        public string PostData { get; private set; }

        /// <summary>Extra request headers, or null.</summary>
        public string HttpHeaders { get; private set; }
    }

    /// <summary>A .NET function page script can call.</summary>
    public interface BrowserFunction
    {
        /// <summary>Runs the function with the page's arguments.</summary>
        JSValue invoke(params JSValue[] args);
    }

    /// <summary>A script value: undefined, null, boolean, number, string or object.</summary>
    public class JSValue
    {
        private static readonly object UndefinedMark = new object();
        private readonly object m_value;

        internal static readonly JSValue Undefined = new JSValue(UndefinedMark);

        internal JSValue(object value)
        {
            m_value = value;
        }

        /// <summary>A number value.</summary>
        public static JSValue Create(double value)
        {
            return new JSValue(value);
        }

        internal static JSValue From(object arg)
        {
            if (arg == null || arg is string || arg is bool)
            {
                return new JSValue(arg);
            }

            return arg as JSValue ?? new JSValue(Convert.ToDouble(arg, CultureInfo.InvariantCulture));
        }

        /// <summary>The number, or NaN when the value is not one.</summary>
        public double GetNumber()
        {
            return m_value is double d ? d : double.NaN;
        }

        /// <summary>The value as an object, or null when it is not one.</summary>
        public JSObject AsObject()
        {
            return this as JSObject;
        }

        /// <summary>The value as script would print it.</summary>
        public override string ToString()
        {
            switch (m_value)
            {
                case null:
                    return "null";
                case bool b:
                    return b ? "true" : "false";
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return m_value == UndefinedMark ? "undefined" : m_value.ToString();
            }
        }
    }

    /// <summary>A script object with named properties.</summary>
    public class JSObject : JSValue
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        internal JSObject() : base("[object Object]")
        {
        }

        /// <summary>Sets a property; a <see cref="BrowserFunction"/> value becomes callable by that name.</summary>
        public bool SetProperty(string name, object value)
        {
            m_properties[name] = value;
            return true;
        }

        internal bool TryGetProperty(string name, out object value)
        {
            return m_properties.TryGetValue(name, out value);
        }
    }
}

namespace DotNetBrowser.Events
{
    /// <summary>The status text changed (here: a load finished; the text is its address).</summary>
    public class StatusEventArgs : EventArgs
    {
        internal StatusEventArgs(string text)
        {
            Text = text;
        }

        /// <summary>The status text.</summary>
        public string Text { get; private set; }
    }

    /// <summary>A frame finished loading.</summary>
    public class FinishLoadingEventArgs : EventArgs
    {
        internal FinishLoadingEventArgs(string url)
        {
            URL = url;
        }

        /// <summary>The address loaded.</summary>
        public string URL { get; private set; }
    }
}
