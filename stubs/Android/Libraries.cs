// Stands in for the Android entry points of the libraries the head starts: Xamarin.Essentials'
// Platform, FFImageLoading's renderer and image service, TouchEffect's preserver, Rg.Plugins.Popup's
// Popup.Init, and Xamarin.Android.Net's AndroidClientHandler. They set nothing up here: the shared
// stand-ins need no platform.
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public void Initialize(Config.Configuration configuration)
        {
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace TouchEffect.Android
{
    public static class TouchEffectPreserver
    {
        public static void Preserve()
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context)
        {
        }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
    }
}
