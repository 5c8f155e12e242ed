// Stand-in for Xamarin.Forms and Xamarin.Forms.Platform.Android (not served by NuGet): the pages, the WebView element,
// and the activity that renders the page's view through the renderer exported for its type on the stand-in Android.
using System.Reflection;

namespace Xamarin.Forms
{
    public class Application
    {
        public Page MainPage { get; set; }
    }

    public class Page
    {
        protected virtual bool OnBackButtonPressed() => false;
        public bool SendBackButtonPressed() => OnBackButtonPressed();
    }

    public class ContentPage : Page
    {
        public View Content { get; set; }
    }

    public struct LayoutOptions
    {
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions();
    }

    public class View
    {
        public LayoutOptions VerticalOptions { get; set; }
        public LayoutOptions HorizontalOptions { get; set; }
    }

    public class WebViewSource
    {
        internal string Url;
        public static implicit operator WebViewSource(string url) => new WebViewSource { Url = url };
    }

    public class WebView : View
    {
        WebViewSource source;
        internal Android.Webkit.WebView Control;

        public WebViewSource Source
        {
            get { return source; }
            set { source = value; Control?.LoadUrl(value.Url); }
        }

        public bool CanGoBack => Control != null && Control.CanGoBack();
        public void GoBack() => Control?.GoBack();
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }

    public static class Forms
    {
        /// <summary>
        /// Empty here, whereas Xamarin.Forms' Init sets up the platform services that pages and
        /// renderers rely on.
        /// </summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust { Resize }

    public static class Application
    {
        internal static WindowSoftInputModeAdjust Mode;
        /// <summary>
        /// Only stores the mode, whereas Xamarin.Forms changes how the activity's window resizes
        /// for the soft keyboard.
        /// </summary>
        public static void SetWindowSoftInputModeAdjust(Xamarin.Forms.Application element, WindowSoftInputModeAdjust value) => Mode = value;
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs
    {
        /// <summary>
        /// newElement is dropped and there is no NewElement property, unlike Xamarin.Forms, whose
        /// arguments carry both elements.
        /// </summary>
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; }
        public TElement OldElement { get; }
    }

    public class WebViewRenderer
    {
        readonly global::Android.Content.Context context;
        public WebViewRenderer(global::Android.Content.Context context) { this.context = context; }
        public WebView Element { get; private set; }
        public global::Android.Webkit.WebView Control { get; private set; }
        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        public void SetElement(WebView element)
        {
            Element = element;
            Control = new global::Android.Webkit.WebView(context);
            OnElementChanged(new ElementChangedEventArgs<WebView>(null, element));
            element.Control = Control;
            Control.LoadUrl(element.Source.Url);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            var view = ((ContentPage)application.MainPage).Content;
            var renderers = new Dictionary<Type, Type> { [typeof(WebView)] = typeof(WebViewRenderer) };
            foreach (var export in application.GetType().Assembly.GetCustomAttributes<ExportRendererAttribute>())
            {
                renderers[export.Handler] = export.Target;
            }
            var type = view.GetType();
            while (!renderers.ContainsKey(type))
            {
                type = type.BaseType;
            }
            ((WebViewRenderer)Activator.CreateInstance(renderers[type], this)).SetElement((WebView)view);
        }

        public override void OnBackPressed()
        {
            if (!application.MainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }
}
