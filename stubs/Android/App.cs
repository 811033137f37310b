// Stands in for Android.App of Mono.Android: Activity (created by the system, finished by
// FinishAffinity), the Application context, Service, the manifest attributes, and the
// notification manager, which writes each notification to the console and keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        // What the system does to start the activity.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        // Finishes the activity and the task under it: the app's last screen closes and the
        // process's main loop ends.
        public void FinishAffinity()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Console.WriteLine($"[activity] {GetType().FullName} finished");
            OnDestroy();
            Looper.MainLooper?.Quit();
        }
    }

    public class Application : ContextWrapper
    {
        readonly Content.Res.AssetManager _assets;

        // The host (or a test) makes the application context with the folder holding the assets.
        // The app's files folder (the personal folder, $HOME/Documents on .NET here) exists from
        // then on, as it does on a device; GetFolderPath(Personal) gives "" until it exists.
        public Application(string assetsFolder)
        {
            _assets = new Content.Res.AssetManager(assetsFolder);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
        }

        public static Context Context { get; set; }

        public override Content.Res.AssetManager Assets => _assets;
    }

    public abstract class Service : ContextWrapper
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public enum NotificationPriority
    {
        Default = 0,
    }

    public class Notification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string ChannelId { get; internal set; }
        public int SmallIcon { get; internal set; }
        // What a tap on the notification starts; none, and the tap does nothing.
        public PendingIntent ContentIntent { get; internal set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        OneShot = 0x40000000,
    }

    // An intent handed to the system to start later, as a notification's tap does.
    public class PendingIntent
    {
        public Content.Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public bool LightsEnabled { get; private set; }
        public long[] VibrationPattern { get; private set; }

        public void EnableLights(bool lights) => LightsEnabled = lights;

        public void SetVibrationPattern(long[] vibrationPattern) => VibrationPattern = vibrationPattern;
    }

    // The device's notification shade: channels and posted notifications live for the process.
    public class NotificationManager
    {
        public static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public static List<Notification> Posted { get; } = new List<Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification)
        {
            Console.WriteLine($"[notification] #{id} ({notification.ChannelId}) \"{notification.Title}\": {notification.Text}");
            Posted.Add(notification);
        }
    }
}
