// Stands in for Xamarin.Firebase (Common, Iid, Messaging) on the device: the app's instance token
// (made once, kept in the personal folder), and delivery of push messages and new tokens to the
// app's services, found as Android finds them (by their intent filters) and run on the main looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase
{
    public class FirebaseApp
    {
        static FirebaseApp s_default;

        public static FirebaseApp InitializeApp(Context context) => s_default ??= new FirebaseApp();

        // The manifest's services for an intent action, as the system resolves them.
        internal static IEnumerable<Type> Services(Type baseType, string action) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .Where(t => t != null && !t.IsAbstract && baseType.IsAssignableFrom(t)
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types; }
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        static string TokenFile =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "firebase_instance_id");

        // This install's token: made on first use, kept until a new one is issued.
        public string Token
        {
            get
            {
                if (!File.Exists(TokenFile))
                    Save(Guid.NewGuid().ToString("N") + ":APA91b" + Guid.NewGuid().ToString("N"));
                return File.ReadAllText(TokenFile);
            }
        }

        internal static void Save(string token)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
            File.WriteAllText(TokenFile, token);
        }
    }

    public abstract class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public abstract class FirebaseMessagingService : Service
    {
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        const string InstanceIdEvent = "com.google.firebase.INSTANCEID_EVENT";

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        // A push message arrives: the app's messaging service gets it on the main looper.
        public static void Deliver(RemoteMessage message)
        {
            Console.WriteLine($"[push] {message}");
            foreach (var type in FirebaseApp.Services(typeof(FirebaseMessagingService), MessagingEvent))
                Looper.MainLooper.Post(() => ((FirebaseMessagingService)Activator.CreateInstance(type)).OnMessageReceived(message));
        }

        // Firebase issues a new token: it becomes this install's token, and the app's messaging
        // service (OnNewToken) and instance-id service (OnTokenRefresh) hear of it on the main looper.
        public static void DeliverNewToken(string token)
        {
            Console.WriteLine($"[push] new token {token}");
            Iid.FirebaseInstanceId.Save(token);
            foreach (var type in FirebaseApp.Services(typeof(FirebaseMessagingService), MessagingEvent))
                Looper.MainLooper.Post(() => ((FirebaseMessagingService)Activator.CreateInstance(type)).OnNewToken(token));
            foreach (var type in FirebaseApp.Services(typeof(Iid.FirebaseInstanceIdService), InstanceIdEvent))
                Looper.MainLooper.Post(() => ((Iid.FirebaseInstanceIdService)Activator.CreateInstance(type)).OnTokenRefresh());
        }
    }

    public class RemoteMessage
    {
        readonly Notification _notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
        {
            Data = data ?? new Dictionary<string, string>();
            _notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public override string ToString() =>
            (_notification == null ? "" : $"notification \"{_notification.Title}\": {_notification.Body} ")
            + "data {" + string.Join(", ", Data.Select(p => $"{p.Key}={p.Value}")) + "}";

        public class Notification
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
            public string BodyLocalizationKey { get; set; }
        }
    }
}
