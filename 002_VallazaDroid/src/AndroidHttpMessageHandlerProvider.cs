/*
 * Gives shared code, through the Xamarin.Forms dependency service, an AndroidClientHandler so that
 * HTTP requests use Android's native network stack.
 */
using System.Net.Http;
using Vallaza.Droid;
using static Vallaza.App;
using Xamarin.Android.Net;
[assembly: Xamarin.Forms.Dependency(typeof(AndroidHttpMessageHandlerProvider))]
namespace Vallaza.Droid
{
    public class AndroidHttpMessageHandlerProvider : INativeHttpMessageHandlerProvider
    {
        public HttpMessageHandler Get()
        {
            return new AndroidClientHandler();
        }
    }
}
