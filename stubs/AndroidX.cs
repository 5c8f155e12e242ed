// Stand-in for AndroidX.Core (Xamarin.AndroidX.Core), which needs the Android workload: permissions and the FileProvider on the stand-in device.
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.Content;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Device.Permissions.GetValueOrDefault(permission) ? Permission.Granted : Permission.Denied;
    }

    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!Device.AppManifest.Descendants("provider").Any(provider => (string)provider.Attribute(Device.A + "authorities") == authority))
            {
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            return Android.Net.Uri.Parse($"content://{authority}/" + Path.GetRelativePath(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, file.AbsolutePath));
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        // true once the user has denied the permission
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => Device.Permissions.TryGetValue(permission, out var granted) && !granted;

        // a dialog for each permission not granted yet, answered by the user
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // Answered synchronously in this stub, before RequestPermissions returns; Android
            // shows the dialog and delivers the result later.
            var results = permissions.Select(permission => Device.Permissions[permission] = ContextCompat.CheckSelfPermission(activity, permission) == Permission.Granted || Device.Answer(permission));
            activity.OnRequestPermissionsResult(requestCode, permissions, results.Select(granted => granted ? Permission.Granted : Permission.Denied).ToArray());
        }
    }
}
