/*
 * Small permission and settings helpers used by the WebView renderer's location, camera and file
 * code.
 */
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace cyladex.Android
{
    public static class Utils
    {
        /// <summary>
        /// Returns the current status if it is already granted; otherwise it requests the
        /// permission and returns the new status, or the earlier status if the results lack that
        /// permission.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermissions(Permission permission, string name)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                if (!results.ContainsKey(permission))
                {
                    return status;
                }
                status = results[permission];
            }
            return status;
        }

        /// <summary>
        /// Opens this app's system details page, addressed by a package: URI; the NewTask flag lets
        /// it start as its own task.
        /// </summary>
        public static void openAppSettings(MainActivity appActivity)
        {
            global::Android.Content.Intent intent = new global::Android.Content.Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
            intent.AddFlags(global::Android.Content.ActivityFlags.NewTask);
            var uri = global::Android.Net.Uri.FromParts("package", appActivity.PackageName, null);
            intent.SetData(uri);
            appActivity.StartActivity(intent);
        }
    }
}
