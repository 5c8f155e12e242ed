/*
 * Serves as the app's launcher activity: OnCreate starts Xamarin.Essentials and Xamarin.Forms,
 * then loads App with the launch intent's data string, which holds the app link when one opened
 * the app. Permission answers go to the Permissions plugin before the base class sees them. A
 * result from a started activity is handed to the waiting file-chooser callback in the static
 * UploadMessage, with the static mCapturedImageURI standing in when the result carries no data.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.App;
using Plugin.Permissions;
using Xamarin.Forms.Platform.Android;

namespace cyladex.Android
{
    [Activity(Label = "cyladex", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static IValueCallback UploadMessage;
        public static global::Android.Net.Uri mCapturedImageURI;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(Intent.DataString));
        }

        public void CheckPermissions(string[] permissions)
        {
            ActivityCompat.RequestPermissions(this, permissions, 0);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (UploadMessage == null)
            {
                return;
            }
            // the file chooser expects an array: the picked file, else the captured photo; null when cancelled
            UploadMessage.OnReceiveValue(resultCode == Result.Ok ? new[] { data?.Data ?? mCapturedImageURI } : null);
            // Cleared so each callback gets exactly one answer, and any later result finds nothing
            // waiting and is dropped.
            UploadMessage = null;
        }
    }
}
