/*
 * Shows one web view that loads a fixed form address as the page's entire content.
 */
using Xamarin.Forms;

namespace cyladex
{
    public partial class WebPage : ContentPage
    {
        public WebPage()
        {
            browser = new MyWebView();
            browser.Source = "https://app.formportal.example/pf/YOUR_FORM_ID/bttg_/YOUR_ACCESS_TOKEN";
            Content = browser;
            // Both axes fill and expand, so the view spans the whole page.
            Content.VerticalOptions = LayoutOptions.FillAndExpand;
            Content.HorizontalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
