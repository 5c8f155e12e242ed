/*
 * Subclasses WebView without adding behaviour, so it renders like WebView.
 */
using Xamarin.Forms;

namespace cyladex
{
    public class MyWebView : WebView
    {
        public MyWebView()
        {

        }
    }
}
