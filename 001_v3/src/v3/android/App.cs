using Xamarin.Forms;
using Xamarin.Essentials;

namespace cyladex
{
	public partial class App : Xamarin.Forms.Application
	{
		public App(string Url)
		{
            // Track must run before WebPage is built below, because the WebPage constructor reads
            // VersionTracking.IsFirstLaunchEver.
            VersionTracking.Track();
            // Resize shrinks the page when the soft keyboard opens, so focused inputs in the web
            // view stay visible.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            MainPage = new WebPage(Url);
        }
        
    }

    public partial class WebPage : ContentPage
    {
        //the page html shell
        readonly WebView browser = new WebView();

        
        private string appDotNinjaUrl = "https://app.portal-one.example/__/?version=3.1&env=app&os=android";
        private string appDotComUrl = "https://app.portal-two.example/__/?version=3.1&env=app&os=android";
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Set default URL
            string Url = Preferences.Get("AppUrlString", appDotNinjaUrl);


            // Back walks the web history first. When there is none, it reloads the stored portal
            // URL instead of closing the app, because this method always returns true.
            if (browser.CanGoBack)
            {
                browser.GoBack();
                return true;
            }
            browser.Source = Url;

            return true;

        }
        /// <summary>
        /// The stored preference picks the start page. The first launch ever stores appDotComUrl,
        /// and a later launch with nothing stored falls back to appDotNinjaUrl. A non-null Url
        /// replaces it for this page only and is not written back.
        /// </summary>
        public WebPage(string Url)
        {
            // Get the stored preference value
            var savedUrl = Preferences.Get("AppUrlString", null);

            // Check if this is the first app launch after installation
            if (VersionTracking.IsFirstLaunchEver)
            {
                // This is the first launch after installation
                // Set the default URL to appDotComUrl
                Preferences.Set("AppUrlString", appDotComUrl);
                savedUrl = appDotComUrl;
            }
            else if (savedUrl == null)
            {
                // Store the appDotNinjaUrl value in device's value
                Preferences.Set("AppUrlString", appDotNinjaUrl);
                savedUrl = appDotNinjaUrl;
            }

            browser.Source = savedUrl;

            // Check if the browser source is not equal to the original Url
            if (Url != null && browser.Source.ToString() != Url)
            {
                // Change the browser source back to the original Url
                browser.Source = Url;
            }

            Content = browser;

            Content.VerticalOptions = LayoutOptions.FillAndExpand;
            Content.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

    }
}
