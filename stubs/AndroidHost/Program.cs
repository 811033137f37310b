// Stands in for what Android does to start the app and no more: it makes the application context
// (the head's Assets beside this program, the personal folder under $HOME), starts the activity
// that Properties/AndroidManifest.xml names as launcher, and runs the main looper until that
// activity finishes. Standard input is the device's push channel:
//   push {"data":{...}}  or  push {"notification":{"title":...,"body":...}}   a Firebase message
//   token <value>                                                         a new Firebase token
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.OS;
using Firebase.Messaging;

static class Program
{
    static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

    static int Main()
    {
        Looper.Prepare();
        Application.Context = new Application(Path.Combine(AppContext.BaseDirectory, "Assets"));

        // The package's assemblies are all there when the app starts.
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            Assembly.LoadFrom(file);

        var activity = (Activity)Activator.CreateInstance(FindType(LauncherName()));
        activity.PerformCreate(null);
        new Thread(ReadPushChannel) { IsBackground = true }.Start();
        Looper.Loop();
        return 0;
    }

    // The activity whose intent filter has action MAIN and category LAUNCHER.
    static string LauncherName()
    {
        var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));
        string package = (string)manifest.Root.Attribute("package");
        var launcher = manifest.Descendants("activity").First(activity => activity.Elements("intent-filter").Any(filter =>
            filter.Elements("action").Any(a => (string)a.Attribute(AndroidNs + "name") == "android.intent.action.MAIN")
            && filter.Elements("category").Any(c => (string)c.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER")));
        string name = (string)launcher.Attribute(AndroidNs + "name");
        return name.StartsWith(".") ? package + name : name;
    }

    static Type FindType(string name) =>
        AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(assembly =>
            {
                try { return assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            })
            .First(t => typeof(Activity).IsAssignableFrom(t) && string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));

    static void ReadPushChannel()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.StartsWith("push "))
            {
                try { FirebaseMessagingService.Deliver(ParseMessage(line.Substring(5))); }
                catch (JsonException e) { Console.WriteLine($"[push] not JSON: {e.Message}"); }
            }
            else if (line.StartsWith("token "))
                FirebaseMessagingService.DeliverNewToken(line.Substring(6).Trim());
            else if (line.Length > 0)
                Console.WriteLine($"[push] not understood: {line}");
        }
    }

    static RemoteMessage ParseMessage(string json)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        var data = new Dictionary<string, string>();
        if (root.TryGetProperty("data", out var dataElement))
            foreach (var property in dataElement.EnumerateObject())
                data[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
        RemoteMessage.Notification notification = null;
        if (root.TryGetProperty("notification", out var n))
            notification = new RemoteMessage.Notification(
                n.TryGetProperty("title", out var title) ? title.GetString() : null,
                n.TryGetProperty("body", out var body) ? body.GetString() : null);
        return new RemoteMessage(data, notification);
    }
}
