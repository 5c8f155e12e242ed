using Android;
using Android.App;
using Android.Content;
using Android.OS;
using cyladex;
using cyladex.Android;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test launches the app on a fresh device as Android does, and reads what Android shows.
public class AppTests
{
    /// <summary>
    /// Shown after a launch on a device where no URL is stored and nothing has been launched
    /// before.
    /// </summary>
    const string PortalOne = "https://app.portal-one.example/__/?version=3.1&env=app&os=android";
    /// <summary>
    /// Shown on the very first launch of a fresh device.
    /// </summary>
    const string PortalTwo = "https://app.portal-two.example/__/?version=3.1&env=app&os=android";
    /// <summary>
    /// The bytes 104 and 105 are the characters "h" and "i", which the save test reads back from
    /// the written file.
    /// </summary>
    const string SaveMessage = "{\"name\":\"a.txt\",\"dataArray\":[104,105]}";
    readonly List<string> shown = new List<string>();
    readonly List<string> asked = new List<string>();
    /// <summary>
    /// The answer to every permission dialog; it is false by default, so each dialog is denied
    /// until a test sets it.
    /// </summary>
    bool allow;

    /// <summary>
    /// With freshDevice false, the folder and the recorded permissions are kept, so preferences
    /// survive a relaunch, as on a real phone.
    /// </summary>
    Activity Launch(string url = null, int sdk = 34, bool freshDevice = true, Type activity = null)
    {
        if (freshDevice)
        {
            Device.Root = Directory.CreateTempSubdirectory().FullName;
            Device.Permissions.Clear();
        }
        Build.VERSION.SdkInt = (BuildVersionCodes)sdk;
        // Set again on each launch because Device is static and another test may have replaced
        // these hooks.
        Device.Show = shown.Add;
        Device.Answer = permission => { asked.Add(permission); return allow; };
        return Activity.Launch(activity ?? typeof(MainActivity), url);
    }

    static object Js(string method, string arg = null) => Device.WebView.CallJs("android", method, arg);
    /// <summary>
    /// Once the file is gone, Preferences.Get falls back to its default, as if no URL had ever been
    /// stored.
    /// </summary>
    static void ForgetStoredUrl() => File.Delete(Path.Combine(Device.Root, "shared_prefs", "AppUrlString"));
    /// <summary>
    /// Ordinal order puts "a(1).txt" before "a.txt", since '(' (0x28) sorts below '.' (0x2E).
    /// </summary>
    static string[] Downloads() => Directory.GetFiles(Path.Combine(Device.Root, "sdcard", "Download")).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();

    [Fact]
    public void Launch_shows_the_first_stored_or_linked_url()
    {
        Launch();
        Assert.Equal("page: " + PortalTwo, shown[^1]);
        Preferences.Set("AppUrlString", "https://stored.example/");
        // On the same device, a stored URL wins over the first-launch portal.
        Launch(freshDevice: false);
        Assert.Equal("page: https://stored.example/", shown[^1]);
        ForgetStoredUrl();
        // With nothing stored and the first launch over, the app shows PortalOne rather than
        // PortalTwo.
        Launch(freshDevice: false);
        Assert.Equal("page: " + PortalOne, shown[^1]);
        // A link that opens the app wins over the stored URL.
        Launch("https://app.portal-two.example/deep", freshDevice: false);
        Assert.Equal("page: https://app.portal-two.example/deep", shown[^1]);
    }

    [Fact]
    public void Back_goes_back_then_reloads_the_stored_url()
    {
        var activity = Launch();
        Device.WebView.FollowLink("https://help.example/");
        // The first back press leaves the help page and returns to the portal in the WebView's
        // history.
        activity.OnBackPressed();
        Assert.Equal("page: " + PortalTwo, shown[^1]);
        Preferences.Set("AppUrlString", PortalOne);
        // With no page to go back to, back reloads the stored URL instead of closing the app.
        activity.OnBackPressed();
        Assert.Equal("page: " + PortalOne, shown[^1]);
        Assert.DoesNotContain("app closed", shown);
    }

    [Fact]
    public void Portal_two_link_stores_its_url_when_none_is_stored()
    {
        Launch();
        ForgetStoredUrl();
        // Following a portal-two link with nothing stored saves PortalTwo, not the link, and still
        // loads the link.
        Device.WebView.FollowLink("https://app.portal-two.example/x");
        Assert.Equal(PortalTwo, Preferences.Get("AppUrlString", null));
        Assert.Equal(new[] { "page: " + PortalTwo, "page: https://app.portal-two.example/x" }, shown.TakeLast(2));
    }

    [Fact]
    public void Single_sign_on_page_takes_the_system_user_agent()
    {
        Launch();
        Device.WebView.FollowLink("https://login.example/single-sign-on");
        Assert.StartsWith("Dalvik/", Device.WebView.Settings.UserAgentString);
    }

    [Fact]
    public void Location_is_asked_for_then_allowed_or_denied()
    {
        Launch();
        Device.WebView.AskLocation("https://o");
        Assert.Equal("location for https://o: denied", shown[^1]);
        allow = true;
        // Once the permission is granted it stays recorded in Device.Permissions, so the third
        // request is answered without a dialog.
        Device.WebView.AskLocation("https://o");
        Assert.Equal("location for https://o: allowed", shown[^1]);
        asked.Clear();
        Device.WebView.AskLocation("https://o");
        Assert.Equal("location for https://o: allowed", shown[^1]);
        Assert.Empty(asked);
    }

    [Fact]
    public void Media_requests_are_granted_to_the_portal_only()
    {
        Launch();
        Device.WebView.AskMedia(new[] { "VIDEO_CAPTURE", "AUDIO_CAPTURE" });
        Assert.Equal("page granted: VIDEO_CAPTURE AUDIO_CAPTURE", shown[^1]);
        Device.WebView.FollowLink("https://other.example/");
        // After leaving the portal, the current page becomes the request's origin, and the request
        // is denied.
        Device.WebView.AskMedia(new[] { "VIDEO_CAPTURE" });
        Assert.Equal("page denied: VIDEO_CAPTURE", shown[^1]);
    }

    [Fact]
    public void Upload_asks_then_hands_the_pick_or_photo_to_the_page()
    {
        var activity = Launch();
        allow = true;
        // The first call only raises the two dialogs and returns false; the second, with both
        // granted, starts a chooser whose output extra is a content URI under Pictures/Cyladex.
        Assert.False(Device.WebView.ShowFileChooser());
        Assert.Equal(new[] { Manifest.Permission.Camera, Manifest.Permission.ReadMediaImages }, asked);
        Assert.True(Device.WebView.ShowFileChooser());
        Assert.Matches(@"output=content://com\.cyladex\.app\.provider/Pictures/Cyladex/CB_[-\d]+\.jpg", shown[^1]);
        // A picked file is passed on as its URI, a photo with no data as mCapturedImageURI, and a
        // cancel as null.
        activity.ReturnResult(Result.Ok, new Intent().SetData(Android.Net.Uri.Parse("content://media/1")));
        Assert.Equal("page got files: content://media/1", shown[^1]);
        Device.WebView.ShowFileChooser();
        activity.ReturnResult(Result.Ok, null);
        Assert.Equal("page got files: " + MainActivity.mCapturedImageURI, shown[^1]);
        Device.WebView.ShowFileChooser();
        activity.ReturnResult(Result.Canceled, null);
        Assert.Equal("page got files: null", shown[^1]);
    }

    [Fact]
    public void Upload_below_33_asks_for_storage_and_is_refused_once_denied()
    {
        // Below API 33, storage permission is asked for in place of the media-images permission.
        Launch(sdk: 32);
        Assert.False(Device.WebView.ShowFileChooser());
        Assert.Equal(new[] { Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage }, asked);
        asked.Clear();
        Assert.False(Device.WebView.ShowFileChooser());
        // The denials stay recorded in Device.Permissions, so the second call shows no dialog.
        Assert.Empty(asked);
    }

    [Fact]
    public void SaveFile_writes_to_downloads_under_a_free_name()
    {
        Launch();
        // The path part of "../b.txt" is dropped, giving b.txt in Download, and the repeated
        // "a.txt" becomes "a(1).txt".
        Js("saveFile", SaveMessage.Replace("a.txt", "../b.txt"));
        Js("saveFile", SaveMessage);
        Js("saveFile", SaveMessage);
        Assert.Equal(new[] { "a(1).txt", "a.txt", "b.txt" }, Downloads());
        Assert.Equal("hi", File.ReadAllText(Path.Combine(Device.Root, "sdcard", "Download", "a.txt")));
        Assert.Contains(shown, line => line.StartsWith("download: a.txt "));
        Assert.Equal("toast: a.txt download complete", shown[^1]);
    }

    [Fact]
    public void SaveFile_writes_nothing_without_permission_or_json()
    {
        Launch(sdk: 32);
        allow = true;
        // This first save only raises the storage dialog; the second call carries no JSON, and
        // neither one leaves a file.
        Js("saveFile", SaveMessage);
        Assert.Equal(new[] { Manifest.Permission.WriteExternalStorage }, asked);
        Js("saveFile", "not json");
        Assert.Empty(Downloads());
    }

    [Fact]
    public void RequestReview_shows_the_store_dialog()
    {
        Launch();
        Assert.Equal(0, Js("requestReview"));
        Assert.Equal("store review dialog", shown[^1]);
    }

    [Fact]
    public void App_versions_come_from_the_manifest_and_not_the_store()
    {
        Launch();
        Assert.Equal("3.1", Js("getAppVersion"));
        Assert.Null(Js("getAppStoreAppVersion"));
    }

    [Theory]
    [InlineData("askForLocationPermission")]
    [InlineData("askForCameraPermission")]
    public void Asking_for_a_permission_opens_the_app_settings(string method)
    {
        Launch();
        Assert.Null(Js(method));
        Assert.Equal("start activity: { android.settings.APPLICATION_DETAILS_SETTINGS package:com.cyladex.app flags=NewTask }", shown[^1]);
    }

    [Fact]
    public void Camera_permission_is_denied_once_the_user_denies_it()
    {
        Launch();
        Assert.Equal(0, Js("isCameraPermissionDenied"));
        Device.WebView.ShowFileChooser();
        // The file chooser's dialog was denied because allow is false, so the same query now
        // returns 1.
        Assert.Equal(1, Js("isCameraPermissionDenied"));
    }

    [Fact]
    public void Base64_extension_is_read_from_the_header()
    {
        Assert.Equal(".png", cbWebViewRenderer.GetBase64Extension("iVBORw0KGgo"));
        Assert.Equal(".jpg", cbWebViewRenderer.GetBase64Extension("/9j/4AAQ"));
        // A header that matches no known image type gives an empty extension.
        Assert.Equal(string.Empty, cbWebViewRenderer.GetBase64Extension("SGVsbG8="));
    }

    class FormActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Loads App through its parameterless constructor, so no link is passed and the form page
        /// becomes the main page.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState) => LoadApplication(new App());
    }

    [Fact]
    public void Form_page_shows_the_form_in_the_configured_web_view()
    {
        Launch(activity: typeof(FormActivity));
        Assert.Equal("page: https://app.formportal.example/pf/YOUR_FORM_ID/bttg_/YOUR_ACCESS_TOKEN", shown[^1]);
        // The form's WebView still exposes the same "android" JavaScript interface.
        Assert.Equal("3.1", Js("getAppVersion"));
    }
}
