// Stands in for Android.Content (Context and its assets, Intent), Android.Content.PM,
// Android.Content.Res (Resources with a phone's display metrics, ColorStateList) and Android.Util
// (Log, DisplayMetrics) of Mono.Android.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        // Every context reads the application's package: its assets and resources.
        public virtual Res.AssetManager Assets => App.Application.Context.Assets;

        public virtual Res.Resources Resources => Res.Resources.Phone;

        public virtual object GetSystemService(string name) =>
            name == NotificationService ? new App.NotificationManager() : null;
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
    }

    public class Intent
    {
        /// <summary>
        /// packageContext is ignored and Component holds a Type, whereas Android resolves a
        /// ComponentName in the context's package.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        public IDictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content.Res
{
    // The package's assets folder (the head's Assets, copied beside the program).
    public class AssetManager
    {
        readonly string _folder;

        public AssetManager(string folder) => _folder = folder;

        /// <summary>
        /// Reads a plain file from the given folder, not an asset packed in the APK.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(_folder, fileName));
    }

    public class Resources
    {
        // A phone: 1080 x 2160 px at density 3 (360 x 720 dp).
        internal static readonly Resources Phone = new Resources();

        /// <summary>
        /// These metrics are fixed for every context, unlike Android, which reports the device's
        /// display.
        /// </summary>
        public Util.DisplayMetrics DisplayMetrics { get; } =
            new Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 2160, Density = 3f };
    }

    public class ColorStateList
    {
        ColorStateList(int color) => DefaultColor = color;

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList((int)color);

        internal static ColorStateList ValueOf(int argb) => new ColorStateList(argb);
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    // Logcat is the console here.
    public static class Log
    {
        /// <summary>
        /// Returns 0, whereas Android's Log returns the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg)
        {
            Console.WriteLine($"D/{tag}: {msg}");
            return 0;
        }

        public static int Error(string tag, string msg)
        {
            Console.WriteLine($"E/{tag}: {msg}");
            return 0;
        }
    }
}
