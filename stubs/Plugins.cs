// Stand-ins for Plugin.Permissions and Plugin.StoreReview (not served by NuGet): permissions asked through the stand-in Android;
// the store's review dialog is only shown.
using Android;
using Android.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { LocationWhenInUse }

    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        static readonly Dictionary<Permission, string> Names = new Dictionary<Permission, string> { [Permission.LocationWhenInUse] = Manifest.Permission.AccessFineLocation };
        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> pending;
        Permission[] requested;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var request = pending = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>();
            requested = permissions;
            ActivityCompat.RequestPermissions((Activity)Application.Context, permissions.Select(permission => Names[permission]).ToArray(), 24);
            return request.Task;
        }

        // completes the request once the activity hands Android's answer on
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            pending?.SetResult(requested.ToDictionary(permission => permission, Status));
            pending = null;
        }

        static PermissionStatus Status(Permission permission) => ContextCompat.CheckSelfPermission(Application.Context, Names[permission]) == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
    }
}

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        /// <summary>
        /// Prints a line and ignores testMode, whereas the plugin asks the store for its in-app
        /// review dialog.
        /// </summary>
        public void RequestReview(bool testMode) => Device.Show("store review dialog");
    }
}
