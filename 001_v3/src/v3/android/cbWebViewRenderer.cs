/*
 * Replaces the Android renderer for every Xamarin.Forms WebView so the page gets JavaScript, DOM
 * storage and file access, plus a script object named android that is backed by
 * CyladexJSInterface. CustomWebViewClient and CustomChromeClient share the AppUrlString preference
 * with WebPage. The client stores the portal-two address when navigation reaches that host, and
 * the chrome client grants camera or microphone only to the stored host. File uploads, geolocation
 * and file saves check runtime permissions through MainActivity before acting. When a permission
 * is missing they start a request and return, so the page has to try again.
 */
using Android.Webkit;
using System;
using Xamarin.Forms.Platform.Android;
using AndroidX.Core.Content;
using Android;
using Java.Interop;
using Android.Content.PM;
using Sentry;
using Xamarin.Essentials;
using AndroidX.Core.App;
using Android.Content;
using Android.Widget;
using Plugin.StoreReview;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(cyladex.Android.cbWebViewRenderer))]

// web view js interface

namespace cyladex.Android
{
    /// <summary>
    /// The ExportRenderer attribute above registers this type, so Xamarin.Forms builds one for each
    /// WebView and exposes the native Android WebView as Control.
    /// </summary>
    public class cbWebViewRenderer : WebViewRenderer
    {
        public cbWebViewRenderer(Context context) : base(context) { }
        /// <summary>
        /// Configures Control when a new element is attached; the clients and the JS interface set
        /// here are what the rest of this file depends on.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            global::Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
            // Any change that carries an old element, or leaves no new element, takes this branch,
            // so swapping elements does not reconfigure Control.
            if (e.OldElement != null || Element == null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                return;
            }

            // These settings apply to the whole WebView, not to one page; DOM storage and database
            // support let the web app keep its web storage.
            Control.Settings.JavaScriptEnabled = true;
            Control.Settings.AllowFileAccess = true;
            Control.Settings.AllowFileAccessFromFileURLs = true;
            Control.Settings.AllowUniversalAccessFromFileURLs = true;
            Control.Settings.AllowContentAccess = true;
            Control.Settings.DomStorageEnabled = true;
            Control.Settings.DatabaseEnabled = true;
            // Page script reaches CyladexJSInterface as window.android, and only its members
            // marked both JavascriptInterface and Export can be called.
            Control.AddJavascriptInterface(new CyladexJSInterface(Control), "android");
            Control.SetWebViewClient(new CustomWebViewClient());
            Control.SetWebChromeClient(new CustomChromeClient(Control.Context));

        }



        /// <summary>
        /// Watches navigation so the stored portal address follows the host the user actually
        /// reaches.
        /// </summary>
        public class CustomWebViewClient : WebViewClient
        {
            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                // This is a plain substring test on the full URL, so a query string or fragment
                // containing single-sign-on also triggers it.
                if (url.Contains("single-sign-on"))
                {
                    // Swaps the WebView user agent for the JVM default http.agent value; because
                    // it is set after the page finishes, it affects later requests and stays in
                    // place for the pages that follow.
                    view.Settings.UserAgentString = Java.Lang.JavaSystem.GetProperty("http.agent");
                }

                base.OnPageFinished(view, url);

            }

            /// <summary>
            /// Only records a URL and never blocks navigation itself, since it always returns the
            /// base decision.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
            {
                // Check if the URL contains "app.portal-two.example"
                if (request.Url.Host.Contains("app.portal-two.example"))
                {
                    // Get the stored preference value
                    var savedUrl = Preferences.Get("AppUrlString", null);
                    // Writing happens only when nothing is stored, so an existing choice,
                    // including the portal-one default that WebPage writes, is never overwritten
                    // here.
                    if (savedUrl == null)
                    {
                        // Store the "https://app.portal-two.example/__/?version=3.1&env=app&os=android" value in Preferences
                        Preferences.Set("AppUrlString", "https://app.portal-two.example/__/?version=3.1&env=app&os=android");
                        // WebPage reads AppUrlString for its start page and for its back-button
                        // fallback, so from here on both use the portal-two address; Reload
                        // re-requests the page currently shown.
                        view.Reload();
                    }
                }

                return base.ShouldOverrideUrlLoading(view, request);
            }
        }

        /// <summary>
        /// Handles prompts at the browser level: location, camera or microphone requests from page
        /// script, and file inputs.
        /// </summary>
        public class CustomChromeClient : WebChromeClient
        {
            /// <summary>
            /// Cast to MainActivity for permission checks; the renderer passes Control.Context,
            /// which has to be that activity for the casts to give a non-null value.
            /// </summary>
            private readonly Context _context;

            public CustomChromeClient(Context context)
            {
                _context = context;
            }

            public CustomChromeClient()
            {
            }

            /// <summary>
            /// Declared async void so the permission request can be awaited before the WebView
            /// callback is answered. Each path that completes calls callback.Invoke once, with
            /// retain false, so the WebView asks again next time instead of remembering the answer.
            /// </summary>
            public override async void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
            {
                var activity = _context as MainActivity;

                // If fine location is already held, access is allowed at once; otherwise the
                // plugin's request decides.
                if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.AccessFineLocation) != Permission.Granted)
                {
                    // Both branches run the same request, mapping Granted to allow and any other
                    // status to deny.
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.AccessFineLocation))
                    {
                        var permissionStatus = await Utils.CheckPermissions(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse, "Location");
                        if (permissionStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            callback.Invoke(origin, true, false); // Allow location access
                        }
                        else
                        {
                            callback.Invoke(origin, false, false); // Deny location access
                        }
                    }
                    else
                    {
                        var permissionStatus = await Utils.CheckPermissions(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse, "Location");
                        if (permissionStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            callback.Invoke(origin, true, false); // Allow location access
                        }
                        else
                        {
                            callback.Invoke(origin, false, false); // Deny location access
                        }
                    }
                }
                else
                {
                    callback.Invoke(origin, true, false); // Allow location access
                }
            }

            /// <summary>
            /// Only hosts are compared, so any scheme or port on the stored host passes, and with
            /// no stored URL every request is denied.
            /// </summary>
            public override void OnPermissionRequest(PermissionRequest request)
            {
                // Only the portal the app shows gets camera or microphone
                var savedUrl = Preferences.Get("AppUrlString", null);
                if (savedUrl != null && request.Origin.Host == global::Android.Net.Uri.Parse(savedUrl).Host)
                {
                    // GetResources returns everything the page asked for in this request, so
                    // camera and microphone are granted together when both are requested.
                    request.Grant(request.GetResources());
                }
                else
                {
                    request.Deny();
                }
            }

            /// <summary>
            /// Returning true tells the WebView that the callback will be invoked later; the paths
            /// that return false start no picker.
            /// </summary>
            public override bool OnShowFileChooser(global::Android.Webkit.WebView webView, IValueCallback filePathCallback, WebChromeClient.FileChooserParams fileChooserParams)
            {
                MainActivity mainActivity = webView.Context as MainActivity;
                // This is stored before any permission check, so the static UploadMessage holds
                // this callback even on the paths that return false.
                MainActivity.UploadMessage = filePathCallback;

                // From Android 13 (Tiramisu) on, ReadMediaImages is checked and requested instead
                // of WriteExternalStorage.
                bool isAndroid13OrHigher = global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu;

                bool hasCameraPermission = ContextCompat.CheckSelfPermission(mainActivity, global::Android.Manifest.Permission.Camera) == Permission.Granted;
                bool hasMediaPermission = isAndroid13OrHigher ? ContextCompat.CheckSelfPermission(mainActivity, Manifest.Permission.ReadMediaImages) == Permission.Granted : ContextCompat.CheckSelfPermission(mainActivity, global::Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted;
                bool shouldShowCameraPermissionRationale = ActivityCompat.ShouldShowRequestPermissionRationale(mainActivity, global::Android.Manifest.Permission.Camera);
                bool shouldShowWritePermissionRationale = isAndroid13OrHigher ? ActivityCompat.ShouldShowRequestPermissionRationale(mainActivity, global::Android.Manifest.Permission.ReadMediaImages) : ActivityCompat.ShouldShowRequestPermissionRationale(mainActivity, global::Android.Manifest.Permission.WriteExternalStorage);
                // Calling ShouldShowRequestPermissionRationale(permission) after a previous request denial has been issued
                // results in a return value of false if the user also checks Don't ask again and a return value of true
                // if the user denies the request without selecting Don't ask again.
                if (shouldShowCameraPermissionRationale || shouldShowWritePermissionRationale)
                {
                    // The user has denied the permission.
                    return false;
                }
                else if (!hasCameraPermission || !hasMediaPermission)
                {
                    // The user has not granted permission, or Android thinks permission is not granted due to Don't ask again
                    // or when the user has not granted permission during a prior app lifetime.
                    string[] permissions;
                    // Camera and the media permission are requested together, even if only one of
                    // them is missing.
                    if (isAndroid13OrHigher)
                    {
                        permissions = new string[] { global::Android.Manifest.Permission.Camera, global::Android.Manifest.Permission.ReadMediaImages };
                    }
                    else
                    {
                        permissions = new string[] { global::Android.Manifest.Permission.Camera, global::Android.Manifest.Permission.WriteExternalStorage };
                    }
                    // This starts the request and the method returns at once, so the user has to
                    // open the file input again after granting.
                    mainActivity.CheckPermissions(permissions);
                    // No further action until the user acts.
                    return false;
                }
                else
                {
                    // The permission is already granted.
                    try
                    {
                        // Captured photos go to a Cyladex folder under the public Pictures
                        // directory; Mkdir creates only that last level.
                        Java.IO.File imageStorageDir = new Java.IO.File(global::Android.OS.Environment.GetExternalStoragePublicDirectory(
                                global::Android.OS.Environment.DirectoryPictures), "Cyladex");
                        if (!imageStorageDir.Exists())
                        {
                            imageStorageDir.Mkdir();
                        }

                        // Names follow CB_yyyy-MM-dd--HH-mm-ss.jpg in local time, so two captures
                        // within the same second get the same path.
                        string image_name = "CB_" + DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss") + ".jpg";
                        string file_path = System.IO.Path.Combine(imageStorageDir.AbsolutePath, image_name);
                        Java.IO.File mFile = new Java.IO.File(file_path);
                        // The authority, which is the package name plus .provider, has to match a
                        // FileProvider declared by the app, or GetUriForFile throws and the catch
                        // below reports it.
                        MainActivity.mCapturedImageURI = AndroidX.Core.Content.FileProvider.GetUriForFile(mainActivity, mainActivity.ApplicationContext.PackageName + ".provider", mFile);

                        // Create camera intent
                        Intent cameraIntent = new Intent(global::Android.Provider.MediaStore.ActionImageCapture);
                        // With ExtraOutput set, the camera app writes the full-size photo to this
                        // URI instead of returning only a thumbnail.
                        cameraIntent.PutExtra(global::Android.Provider.MediaStore.ExtraOutput, MainActivity.mCapturedImageURI);

                        // Create file chooser intent
                        Intent chooserIntent = new Intent(Intent.ActionGetContent);
                        chooserIntent.AddCategory(Intent.CategoryOpenable);
                        chooserIntent.SetType("image/*");

                        // Combine the intents
                        Intent combinedIntent = Intent.CreateChooser(chooserIntent, "Choose image");
                        // ExtraInitialIntents adds the camera as a choice next to the apps that
                        // answer the content request, all in one chooser.
                        combinedIntent.PutExtra(Intent.ExtraInitialIntents, new Intent[] { cameraIntent });

                        // Start the combined intent
                        mainActivity.StartActivityForResult(combinedIntent, filechooser_resultcode);

                        return true;
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure while preparing the folder, the file URI or the intents is
                        // reported to Sentry.
                        SentrySdk.CaptureException(ex);
                        return true;
                    }
                }

            }
            /// <summary>
            /// The request code passed to StartActivityForResult; the chooser's activity result
            /// comes back under this value.
            /// </summary>
            private static int filechooser_resultcode = 1;
        }

        /// <summary>
        /// A message shape with a name and a string payload, for use with Json.NET.
        /// </summary>
        public class CBmessage
        {
            public string name { get; set; }
            public string dataString { get; set; }
        }
        /// <summary>
        /// The JSON shape that saveFile parses, for example {"name":"a.pdf","dataArray":[1,2,3]};
        /// Json.NET matches these property names without regard to case.
        /// </summary>
        public class saveFileMessage
        {
            public string name { get; set; }
            public int[] dataArray { get; set; }
        }
        /// <summary>
        /// Upper-cases the first five base64 characters and maps known prefixes to a file
        /// extension, returning an empty string for anything else. A string shorter than five
        /// characters makes Substring throw, and a null string throws too.
        /// </summary>
        public static string GetBase64Extension(string base64String)
        {
            string headerChars = base64String.Substring(0, 5);

            switch (headerChars.ToUpper())
            {
                case "IVBOR": // PNG
                    return ".png";
                case "/9J/4": // JPEG
                    return ".jpg";
                case "AAAAF": // MP4
                    return ".mp4";
                case "JVBER": // PDF
                    return ".pdf";
                case "AAABA": // ICO
                    return ".ico";
                case "U1PKC": // TXT
                    return ".txt";
                default:
                    return string.Empty;
            }
        }



        /// <summary>
        /// Keeps the WebView's context, which the methods cast to MainActivity when they need
        /// permissions or the settings page.
        /// </summary>
        private class CyladexJSInterface : Java.Lang.Object
        {

            private global::Android.Content.Context context;

            public CyladexJSInterface(global::Android.Webkit.WebView control) { context = control.Context; }


            /// <summary>
            /// Adds a counter before the extension until the path is free: if Download/report.pdf
            /// is taken it tries report(1).pdf, then report(2).pdf. Each try is built from the
            /// original base name, so it never gives report(1)(1).pdf.
            /// </summary>
            private string GetNextFileName(string fileName)
            {
                string extension = System.IO.Path.GetExtension(fileName);
                string directory = System.IO.Path.GetDirectoryName(fileName);
                string nextName = System.IO.Path.Combine(directory, System.IO.Path.GetFileNameWithoutExtension(fileName));

                int count = 0;
                while (System.IO.File.Exists(fileName))
                {
                    count++;
                    fileName = $"{nextName}({count}){extension}";
                }
                return fileName;
            }
            /// <summary>
            /// Below Android 13 this needs WriteExternalStorage; if that is missing it requests it
            /// and returns without saving, so the page has to call saveFile again once it is
            /// granted. From Android 13 on no permission is checked.
            /// </summary>
            [JavascriptInterface]
            [Export]
            public void saveFile(string message)
            {
                MainActivity mainActivity = context as MainActivity;
                if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.Tiramisu) //For Android 12 or lower
                {
                    if (ContextCompat.CheckSelfPermission(mainActivity, Manifest.Permission.WriteExternalStorage) != Permission.Granted) // check downloading permission
                    {

                        string[] permissions = new string[] { Manifest.Permission.WriteExternalStorage };
                        mainActivity.CheckPermissions(permissions);
                        return;
                    }
                }


                try
                {
                    // Malformed JSON throws here and goes to the outer catch, which only sends a
                    // Sentry message; a JSON null gives m == null, and then nothing happens.
                    saveFileMessage m = JsonConvert.DeserializeObject<saveFileMessage>(message);

                    if (m != null)
                    {
                        try
                        {
                            var downloadsPath = System.IO.Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, global::Android.OS.Environment.DirectoryDownloads);
                            // GetFileName drops any directory part of m.name, so the file always
                            // lands directly in Downloads, and GetNextFileName keeps an existing
                            // file from being overwritten.
                            var file = GetNextFileName(System.IO.Path.Combine(downloadsPath, System.IO.Path.GetFileName(m.name)));
                            // Each int is cast to byte, which keeps only its low 8 bits: 255 stays
                            // 255, 256 becomes 0 and -1 becomes 255. A missing dataArray makes
                            // ConvertAll throw, and the inner catch turns that into a failure
                            // toast.
                            byte[] bytes = Array.ConvertAll(m.dataArray, x => (byte)x);
                            System.IO.File.WriteAllBytes(file, bytes);
                            //Add to downloads
                            var downloadManager = (global::Android.App.DownloadManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.DownloadService);
                            // Registers the written file in the system download list under m.name
                            // and shows a download notification; the toast below also uses m.name,
                            // not the numbered file name.
                            downloadManager.AddCompletedDownload(m.name, "file download", true, "application", file, bytes.Length, true);
                            //notify
                            Toast.MakeText(context, m.name + " download complete", ToastLength.Short).Show();

                        }
                        catch (System.Exception ex)
                        {
                            Toast.MakeText(context, m.name + " download failed", ToastLength.Short).Show();
                            SentrySdk.CaptureException(ex);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // sentry get exception
                    SentrySdk.CaptureMessage("Failed to save a file on device " + ex.Message);
                }

            }

			// requestReview
			[JavascriptInterface]
            [Export]
            public int requestReview()
            {
                // Returns 0 when RequestReview returns without throwing, and 1 after reporting an
                // exception; false is its only argument.
                try
                {
                    CrossStoreReview.Current.RequestReview(false);
                    return 0;
                }
                catch (System.Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                    return 1;
                }

            }

            [JavascriptInterface]
            [Export]
            public string getAppVersion()
            {
                // Gives the page the installed version string, or an empty string after reporting
                // a failure.
                try
                {
                    return VersionTracking.CurrentVersion;
                }
                catch (System.Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                    return "";
                }
            }

            [JavascriptInterface]
            [Export]
            public string getAppStoreAppVersion()
            {
                // This is always null, so page script gets null for the store version.
                return null;
            }
            // Ask for location permission by opening settings
            [JavascriptInterface]
            [Export]
            public string askForLocationPermission()
            {
                // Opens the app's system settings page instead of a permission prompt, so the user
                // turns location on there.
                MainActivity mainActivity = context as MainActivity;
                Utils.openAppSettings(mainActivity);
                return null; // Return null, the method doesn't return anything
            }

            // isCameraPermissionDenied returns 1 if the user has denied the camera or media permission
            // returns 0 otherwise
            [JavascriptInterface]
            [Export]
            public int isCameraPermissionDenied()
            {
                // Returns 1 only when Android would show a rationale for the camera or for the
                // media permission (ReadMediaImages on 13 or higher, WriteExternalStorage below).
                // A granted permission, one never asked for, and one denied with Don't ask again
                // all give 0.
                MainActivity mainActivity = context as MainActivity;
                bool isAndroid13OrHigher = global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu;

                bool shouldShowCameraPermissionRationale = ActivityCompat.ShouldShowRequestPermissionRationale(mainActivity, global::Android.Manifest.Permission.Camera);
                bool shouldShowWritePermissionRationale = isAndroid13OrHigher ? ActivityCompat.ShouldShowRequestPermissionRationale(mainActivity, global::Android.Manifest.Permission.ReadMediaImages) : ActivityCompat.ShouldShowRequestPermissionRationale(mainActivity, global::Android.Manifest.Permission.WriteExternalStorage);
                // Calling ShouldShowRequestPermissionRationale(permission) after a previous request denial has been issued
                // results in a return value of false if the user also checks Don't ask again and a return value of true
                // if the user denies the request without selecting Don't ask again.
                if (shouldShowCameraPermissionRationale || shouldShowWritePermissionRationale)
                {
                    // The user has denied the permission.
                    return 1;
                }
                return 0;
            }

            // Ask for camera permission by opening settings
            [JavascriptInterface]
            [Export]
            public string askForCameraPermission()
            {
                // Opens the same app details settings page as askForLocationPermission.
                MainActivity mainActivity = context as MainActivity;
                Utils.openAppSettings(mainActivity);
                return null; // Return null, the method doesn't return anything
            }
        }



    }
}
