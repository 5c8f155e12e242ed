/*
 * Starts the app with a WebPage as its only main page.
 */
using Xamarin.Forms;

namespace cyladex
{
    public partial class App : Application
    {
        public App()
        {
            MainPage = new WebPage();
        }

    }
}
