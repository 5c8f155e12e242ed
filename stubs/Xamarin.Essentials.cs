// Stand-in for Xamarin.Essentials (not served by NuGet): preferences kept in the device's folder, versions from the app's manifest.
using Android;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string PathOf(string key) => Path.Combine(Device.Root, "shared_prefs", key);
        public static string Get(string key, string defaultValue) => File.Exists(PathOf(key)) ? File.ReadAllText(PathOf(key)) : defaultValue;

        public static void Set(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(key)));
            File.WriteAllText(PathOf(key), value);
        }
    }

    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        public static bool IsFirstLaunchEver { get; private set; }
        public static string CurrentVersion => Device.AppManifest.Attribute(Device.A + "versionName").Value;

        public static void Track()
        {
            var versions = Preferences.Get(VersionsKey, "");
            IsFirstLaunchEver = versions == "";
            if (!versions.Split('|').Contains(CurrentVersion))
            {
                Preferences.Set(VersionsKey, versions + CurrentVersion + "|");
            }
        }
    }

    public static class Platform
    {
        /// <summary>
        /// Does nothing here, whereas Xamarin.Essentials' Init records the activity that its other
        /// APIs use.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) { }
    }
}
