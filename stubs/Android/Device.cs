// Stands in for the small device-side pieces of Mono.Android the head touches: Android.OS (Bundle,
// Build), Android.Runtime, Android.Graphics (colours, drawables), the native views a renderer
// holds (Android.Views.View, Android.Widget.TextView/EditText), and the Android.Media and
// Android.Service namespaces that MyMessagingService imports. Also Google Play services
// availability (always available) and AndroidX NotificationCompat.Builder.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API level 33 in this stub, whatever the device; on Android it reports the
            /// running device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // Resource ids are the constants the head's Resource class holds; nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        Color(int argb) => _argb = argb;

        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        public static explicit operator int(Color color) => color._argb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public ColorStateList Color { get; private set; }

        public void SetColor(int argb) => Color = ColorStateList.ValueOf(argb);
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Drawable Background { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public ColorStateList HintTextColors { get; private set; }

        public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;
    }

    // An edit box as the theme makes it: the underline background, the grey hint, the padding.
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            SetBackgroundDrawable(new Drawable());
            SetHintTextColor(ColorStateList.ValueOf(unchecked((int)0x61000000)));
            SetPadding(12, 39, 12, 42);
        }
    }
}

namespace Android.Media
{
    // Imported by MyMessagingService; nothing in it is used.
    public static class RingtoneManager
    {
    }
}

namespace Android.Service.Notification
{
    // Its parent namespace Android.Service is imported by MyMessagingService; nothing is used.
    public abstract class NotificationListenerService
    {
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    // Play services are present on this device.
    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Success for any context here; Google Play services reports a status code reflecting
        /// whether the services are present and current on the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        /// <summary>
        /// False for every code in this stub, while Google Play services gives true for errors the
        /// user can resolve, such as missing services.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Android.App.Notification _notification;

            public Builder(Context context, string channelId)
            {
                _notification = new Android.App.Notification { ChannelId = channelId };
            }

            /// <summary>
            /// SetAutoCancel, SetWhen and SetPriority ignore their arguments here, so the built
            /// notification keeps none of them; AndroidX's builder applies each one.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetWhen(long when) => this;

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetPriority(int priority) => this;

            public Builder SetContentIntent(Android.App.PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Android.App.Notification Build() => new Android.App.Notification
            {
                ChannelId = _notification.ChannelId,
                Title = _notification.Title,
                Text = _notification.Text,
                SmallIcon = _notification.SmallIcon,
                ContentIntent = _notification.ContentIntent,
            };
        }
    }
}
