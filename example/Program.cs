// The phone's part: Android launches the app's MainLauncher activity (URL, when given, is an app link),
// then each input line is an action of the user or the page; permission dialogs are answered by the next line.
using System.Reflection;
using Android;
using Android.App;
using Android.Content;

// Each permission dialog takes the next input line; only "y" grants.
Device.Answer = permission =>
{
    Console.WriteLine($"allow {permission}? (y/n)");
    return Console.ReadLine()?.Trim() == "y";
};
// Found by its MainLauncher flag, as Android picks the activity to start.
var launcher = typeof(cyladex.App).Assembly.GetTypes().First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
var activity = Activity.Launch(launcher, args.FirstOrDefault());
string line;
while ((line = Console.ReadLine()) != null)
{
    // At most three parts, so a js argument keeps its spaces.
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words.FirstOrDefault())
        {
            case "back": activity.OnBackPressed(); break;
            case "link": Device.WebView.FollowLink(words[1]); break;
            case "js": Console.WriteLine("=> " + (Device.WebView.CallJs("android", words[1], words.ElementAtOrDefault(2)) ?? "null")); break;
            case "location": Device.WebView.AskLocation(words[1]); break;
            // media takes every word after the first, so it splits again without the limit of
            // three.
            case "media": Device.WebView.AskMedia(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1..]); break;
            case "upload": Console.WriteLine("=> " + Device.WebView.ShowFileChooser().ToString().ToLower()); break;
            case "pick": activity.ReturnResult(Result.Ok, new Intent().SetData(Android.Net.Uri.Parse(words[1]))); break;
            case "photo": activity.ReturnResult(Result.Ok, null); break;
            case "cancel": activity.ReturnResult(Result.Canceled, null); break;
            default: Console.WriteLine("lines: back | link URL | js METHOD [ARG] | location ORIGIN | media RES... | upload | pick URI | photo | cancel"); break;
        }
    }
    catch (Exception e)
    {
        // GetBaseException unwraps the exception of the reflected JS call; a bad line is reported
        // and reading goes on.
        Console.WriteLine("error: " + e.GetBaseException().Message);
    }
}
