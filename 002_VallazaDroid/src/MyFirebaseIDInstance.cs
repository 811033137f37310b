/*
 * Keeps the stored push token current. Whenever Firebase refreshes the instance ID token, the new
 * value is written to the same Preferences key that MainActivity reads.
 */
using Android.App;
using Android.Util;
using Xamarin.Essentials;
using Firebase.Iid;
namespace Vallaza.Droid
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCEID_EVENT" })]
    public class MyFirebaseIDInstance: FirebaseInstanceIdService
    {

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            SendTokenToServer(refreshedToken);
        }


        void SendTokenToServer(string refreshedToken)
        {
             Preferences.Set("FirebaseInstanceId", refreshedToken);
        }
    }
}
