/*
 * Starts the Android app. It records the screen size in density-independent units, pins the
 * activity to portrait, and sets up image loading, popups, Forms, Material controls and Firebase
 * before loading the shared App. Afterwards it checks for Google Play services and, if no push
 * token is stored yet, saves the current token under the key the messaging services also write.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using static Vallaza.App;
using Xamarin.Essentials;
using Xamarin.Forms;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Android.Gms.Common;
using FFImageLoading.Forms.Platform;
using TouchEffect.Android;
using Rg.Plugins.Popup;
using FFImageLoading;


namespace Vallaza.Droid
{
    /// <summary>
    /// Because the activity handles screen-size and orientation changes itself, Android does not
    /// recreate it, and the Forms state with it, on rotation.
    /// </summary>
    [Activity(Label = "Vallaza", Icon = "@drawable/logo_icon", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Dividing pixels by density gives dp. For example, 1920 px at density 3.0 becomes
            // 640, and the cast drops any fraction.
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            
            CachedImageRenderer.Init(true);
            TouchEffectPreserver.Preserve();
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            HttpClientHandler clientHandler = new HttpClientHandler();
            clientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
            // A server certificate is accepted only when the platform reports no SSL policy
            // errors. Any error rejects the connection for images loaded through this client.
            clientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage httpRequestMessage, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, System.Security.Cryptography.X509Certificates.X509Chain certChain, SslPolicyErrors policyErrors) =>
            {
                return policyErrors == SslPolicyErrors.None;
            };
            HttpClient httpClient = new HttpClient(clientHandler);
            ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration
            { HttpClient = httpClient });
            
            base.OnCreate(savedInstanceState);
            Popup.Init(this);

            // These flags take effect only if they are set before Forms.Init.
            Xamarin.Forms.Forms.SetFlags(new string[] { "FastRenderers_Experimental" });
            Xamarin.Forms.Forms.Init (this, savedInstanceState);
            Firebase.FirebaseApp.InitializeApp(Android.App.Application.Context);
            Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);

            LoadApplication(new App());
            Firebase.FirebaseApp.InitializeApp(Android.App.Application.Context);
            IsPlayServicesAvailable();

         
        }

        
        
        [Obsolete]
        bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            // When Play services are unavailable, the method returns false without prompting the
            // user or saving a token.
            if (resultCode != ConnectionResult.Success)
            {
                GoogleApiAvailability.Instance.IsUserResolvableError(resultCode);
                
                return false;
            }
            else
            {
                //Если нет сохраненного токена или токен не записан, или при чтении токена произошла ошибка 
                if (Preferences.Get("FirebaseInstanceId", " Firebase Id не инициализирован") == " Firebase Id не инициализирован")
                {
                    string refreshedToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
                    Preferences.Set("FirebaseInstanceId", refreshedToken);
                }
                return true;
            }
        }


        [Obsolete]
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding the result lets Xamarin.Essentials complete the permission requests it
            // started.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        

    }
}
