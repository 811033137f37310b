/*
 * Receives Firebase push messages and token updates. Each new token is saved to Preferences, and
 * each message becomes a local notification. A message with no data is built from its notification
 * payload; otherwise the title and body come from the data. Data messages also copy every pair
 * into the intent that reopens MainActivity and store any type_notification value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Service;
using Android.Util;
using AndroidX.Core.App;
using Firebase.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Vallaza.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]

    public class MyMessagingService : FirebaseMessagingService
    {
        const string TAG = "Firebase";
        // Serves as the channel id on Android 8.0 and later, and is passed to the builder on every
        // version.
        readonly string NOTIFICATION_CHANEL_ID = "com.pridebex.Vallaza";

        public override void OnNewToken(string token) // Новый токен, этот коллбэк вызывается при первом запуске приложения или при обновлении токена (см. настройки)
        {

            base.OnNewToken(token);
            Android.Util.Log.Debug(TAG, "Update Token: " + token);

            // MainActivity and the instance ID service write the same key, so the most recent
            // token wins.
            Preferences.Set("FirebaseInstanceId", token);
        }

        // обработка сообщений
        public override void OnMessageReceived(RemoteMessage message)
        {
            Android.Util.Log.Debug(TAG, " пункт 1 F1irebase: ");
            Android.Util.Log.Debug(TAG, " пункт 1 F1irebase: " + message.GetNotification()?.BodyLocalizationKey);

            if (message.Data.Count == 0)
            {
                this.SendNotification(message.GetNotification().Title, message.GetNotification().Body);

            }
            else //message.Data.Count в случае true
            {
                this.SendNotification(message.Data);
            }

        }

        private void SendNotification(IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);//очищаем MainActivity от лишних форм и оставляем только первую (если notification_view false то появляется активность)
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
                Android.Util.Log.Debug(TAG, " f1irebase: " + key + "=" + data[key]);
                // Only this key is persisted; every other pair lives only in the intent extras.
                if (key == "type_notification")
                {
                    Preferences.Set("type_notification", data[key]);
                }
            }

           
            Android.Util.Log.Debug(TAG, " пункт 2 F1irebase: ");
            // A missing title or body leaves the variable null, and the notification then shows
            // without that text.
            data.TryGetValue("title", out String? firebase_title);
            data.TryGetValue("body", out String? firebase_body);


            // A tap on the notification opens MainActivity with the data as extras.
            this.SendNotification(firebase_title, firebase_body, PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable));
        }

        private void SendNotification(string title, string body, PendingIntent contentIntent = null)
        {
            Android.Util.Log.Debug(TAG, " пункт 3 F1irebase: ");
            var notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);

            // Notification channels exist only from Android 8.0 (API 26). On older versions the
            // builder ignores the channel id it is given.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)//это начиная с Oreo 
            {
                var notificationChannel = new NotificationChannel(NOTIFICATION_CHANEL_ID, "Уведомления Vallaza", NotificationImportance.Default);
                notificationChannel.Description = "EDMTDev Channel";
                notificationChannel.EnableLights(true);
                notificationChannel.LightColor = (int)Android.Graphics.Color.Blue;
                // The pattern starts at once, vibrates for 1000 ms, pauses for 500 ms, then
                // vibrates for 1000 ms.
                notificationChannel.SetVibrationPattern(new long[] { 0, 1000, 500, 1000 });
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            var notificationBuilder = new NotificationCompat.Builder(this, NOTIFICATION_CHANEL_ID);

            // Auto-cancel removes the notification once it is tapped. With no content intent, as
            // on the notification-payload path, a tap opens nothing.
            notificationBuilder.SetAutoCancel(true)
                .SetWhen(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(Resource.Drawable.logo_notification)
                .SetPriority((int)NotificationPriority.Default)
                .SetContentIntent(contentIntent);

            // A random id keeps each notification separate instead of replacing the previous one,
            // unless two ids happen to match.
            notificationManager.Notify(new Random().Next(), notificationBuilder.Build());


        }

        

    }
}
