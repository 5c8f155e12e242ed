// Stand-in for Mono.Android (Android and Java), which needs the Android workload and a device:
// Device is the phone itself, a folder with the user's answers and a screen that prints what Android shows.
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android
{
    public static class Device
    {
        public static string Root = System.Environment.GetEnvironmentVariable("ANDROID_DEVICE") ?? Path.Combine(Path.GetTempPath(), "cyladex-device");
        public static readonly Dictionary<string, bool> Permissions = new Dictionary<string, bool>();
        public static Action<string> Show = Console.WriteLine;
        public static Func<string, bool> Answer = permission => false;
        public static Webkit.WebView WebView { get; internal set; }
        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        internal static readonly XElement AppManifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IParcelable { }

    public enum BuildVersionCodes { Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Settable here and read from ANDROID_SDK, defaulting to 34 when unset, whereas
            /// Android's SdkInt is read-only and fixed by the device.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)int.Parse(System.Environment.GetEnvironmentVariable("ANDROID_SDK") ?? "34");
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(Device.Root, "sdcard"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.Host : null;
        public override string ToString() => text;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";
        public string PackageName => Device.AppManifest.Attribute("package").Value;
        /// <summary>
        /// Returns the activity itself, whereas Android returns the application's own context.
        /// </summary>
        public Context ApplicationContext => this;
        /// <summary>
        /// Only prints the intent, whereas Android starts the activity that matches it.
        /// </summary>
        public void StartActivity(Intent intent) => Device.Show("start activity: " + intent);
        /// <summary>
        /// Only the download service exists here and any other name gives null, whereas Android
        /// also returns its other system services.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == DownloadService ? new DownloadManager() : null;
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        readonly List<string> parts = new List<string>();
        public Intent() { }
        public Intent(string action) { Action = action; }
        public string Action { get; }
        public Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) => Add("flags=" + flags);
        public Intent AddCategory(string category) => Add(category);
        public Intent SetType(string type) => Add("type=" + type);
        public Intent PutExtra(string name, IParcelable value) => Add(name + "=" + value);
        public Intent PutExtra(string name, IParcelable[] value) => Add(name + "=[" + string.Join<IParcelable>(", ", value) + "]");
        /// <summary>
        /// The title is ignored here, whereas Android puts it in the chooser intent's title extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target);
        Intent Add(string part) { parts.Add(part); return this; }
        public override string ToString() => "{ " + string.Join(" ", new[] { Action, DataString }.Concat(parts).Where(part => part != null)) + " }";
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short }

    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Device.Show("toast: " + text);
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class DownloadManager : Java.Lang.Object
    {
        public long AddCompletedDownload(string title, string description, bool isMediaScannerScannable, string mimeType, string path, long length, bool showNotification)
        {
            Device.Show($"download: {title} {path} {length}");
            // Always 0 here, whereas Android returns the ID of the new download entry.
            return 0;
        }
    }

    public class Activity : Context
    {
        int requestCode;
        public Intent Intent { get; set; }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Device.Show("app closed");

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            this.requestCode = requestCode;
            // Only prints and keeps the request code; the result arrives when the host calls
            // ReturnResult, not from a started activity.
            StartActivity(intent);
        }

        // Android's part: launching the activity with an intent whose data is an app link, and handing it a started activity's result.
        public static Activity Launch(Type type, string data)
        {
            foreach (var directory in new[] { Android.OS.Environment.DirectoryDownloads, Android.OS.Environment.DirectoryPictures })
            {
                Android.OS.Environment.GetExternalStoragePublicDirectory(directory).Mkdir();
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = new Intent("android.intent.action.MAIN").SetData(data == null ? null : Net.Uri.Parse(data));
            Application.Context = activity;
            activity.OnCreate(null);
            return activity;
        }

        public void ReturnResult(Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Java.Lang
{
    public class Object
    {
        public static implicit operator Object(Object[] value) => value == null ? null : new ArrayObject(value);

        class ArrayObject : Object
        {
            readonly Object[] items;
            internal ArrayObject(Object[] items) { this.items = items; }
            public override string ToString() => string.Join<Object>(" ", items);
        }
    }

    public static class JavaSystem
    {
        /// <summary>
        /// Only http.agent is answered and other keys give null, whereas Java returns the system's
        /// other properties too.
        /// </summary>
        public static string GetProperty(string key) => key == "http.agent" ? $"Dalvik/2.1.0 (Linux; U; Android API {(int)Android.OS.Build.VERSION.SdkInt})" : null;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = Path.GetFullPath(path); }
        public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child)) { }
        public string AbsolutePath { get; }
        public bool Exists() => Directory.Exists(AbsolutePath) || System.IO.File.Exists(AbsolutePath);
        /// <summary>
        /// CreateDirectory makes missing parents and gives true for a folder that already exists,
        /// whereas Java's mkdir makes one level and returns false if it exists.
        /// </summary>
        public bool Mkdir() => Directory.CreateDirectory(AbsolutePath).Exists;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute { }
}
