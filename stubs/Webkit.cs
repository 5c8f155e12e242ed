// Stand-in for Android's WebView (Android.Webkit in Mono.Android): it draws nothing, keeps its history and calls its clients
// as a phone does; the page's part (a link, a JS call, a location, media or file request) comes from the host.
using System.Reflection;
using Android.Content;

namespace Android.Webkit
{
    public class WebView : Java.Lang.Object
    {
        readonly List<string> history = new List<string>();
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        int index = -1;
        WebViewClient client = new WebViewClient();
        WebChromeClient chromeClient = new WebChromeClient();

        public WebView(Context context)
        {
            Context = context;
            Device.WebView = this;
        }

        public Context Context { get; }
        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>
        /// Empty here; on Android it lets desktop developer tools inspect the app's WebViews.
        /// </summary>
        public static void SetWebContentsDebuggingEnabled(bool enabled) { }
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => interfaces[interfaceName] = obj;
        public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);
        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient client) => chromeClient = client;
        public bool CanGoBack() => index > 0;

        /// <summary>
        /// Loading is synchronous here: the history changes and OnPageFinished runs before LoadUrl
        /// returns, whereas Android loads in the background and calls the client later.
        /// </summary>
        public void LoadUrl(string url)
        {
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add(url);
            index++;
            Reload();
        }

        public void GoBack()
        {
            index--;
            Reload();
        }

        public void Reload()
        {
            Device.Show("page: " + history[index]);
            client.OnPageFinished(this, history[index]);
        }

        // The page's part.
        public void FollowLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, new Request { Url = Net.Uri.Parse(url) }))
            {
                LoadUrl(url);
            }
        }

        public object CallJs(string interfaceName, string method, string arg)
        {
            var target = Settings.JavaScriptEnabled ? interfaces[interfaceName] : throw new InvalidOperationException("JavaScript is disabled");
            var member = target.GetType().GetMethod(method);
            if (member?.GetCustomAttribute<JavascriptInterfaceAttribute>() == null)
            {
                throw new MissingMethodException($"window.{interfaceName}.{method} is not a function");
            }
            return member.Invoke(target, member.GetParameters().Length == 0 ? null : new object[] { arg });
        }

        public void AskLocation(string origin) => chromeClient.OnGeolocationPermissionsShowPrompt(origin, new Callback());
        public void AskMedia(string[] resources) => chromeClient.OnPermissionRequest(new PermissionRequest(Net.Uri.Parse(history[index]), resources));
        /// <summary>
        /// Passes null for the chooser parameters, whereas Android always supplies a
        /// FileChooserParams object.
        /// </summary>
        public bool ShowFileChooser() => chromeClient.OnShowFileChooser(this, new Callback(), null);

        class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Net.Uri Url { get; set; }
        }

        class Callback : Java.Lang.Object, GeolocationPermissions.ICallback, IValueCallback
        {
            public void Invoke(string origin, bool allow, bool retain) => Device.Show($"location for {origin}: " + (allow ? "allowed" : "denied"));
            public void OnReceiveValue(Java.Lang.Object value) => Device.Show("page got files: " + (value?.ToString() ?? "null"));
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        /// <summary>
        /// Starts as null here, whereas Android's getter returns the WebView's default user agent.
        /// </summary>
        public string UserAgentString { get; set; }
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class GeolocationPermissions : Java.Lang.Object
    {
        public interface ICallback
        {
            void Invoke(string origin, bool allow, bool retain);
        }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        readonly string[] resources;
        internal PermissionRequest(Net.Uri origin, string[] resources) { Origin = origin; this.resources = resources; }
        public Net.Uri Origin { get; }
        public string[] GetResources() => resources;
        public void Grant(string[] resources) => Device.Show("page granted: " + string.Join(" ", resources));
        public void Deny() => Device.Show("page denied: " + string.Join(" ", resources));
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
        public virtual void OnPermissionRequest(PermissionRequest request) { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }
}
