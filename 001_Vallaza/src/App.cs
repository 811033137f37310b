/*
 * Sets up the application at startup. The constructor loads the XAML, sets a process-wide
 * certificate check, forces the light theme and writes two preferences. It then builds the main
 * page and turns on iOS large titles for its detail navigation page. AuthToken keeps a token and
 * raises a change event only when the value differs. Nested types hold a database file name and
 * contracts for a SQLite connection, an HTTP handler, email login and closing the app.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Vallaza.Models;

namespace Vallaza
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }

        // firebase variables
        string _authToken;

        public string AuthToken
        {
            get
            {
                return _authToken;
            }
            set
            {
                // Ordinal comparison, so setting the same text again, or null over null, raises no
                // event.
                if (string.Equals(_authToken, value, StringComparison.Ordinal))
                {
                    return;
                }

                _authToken = value;
                OnPropertyChanged();
            }
        }

        [System.Obsolete]
        public App ()
        {
            InitializeComponent();

            ServicePointManager.ServerCertificateValidationCallback += (send, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            // Assigning with = drops every handler attached before, so only this check stays. A
            // certificate passes only when no SSL policy error is reported.
            ServicePointManager.ServerCertificateValidationCallback = (message, cert, chain, errors) => { return errors == SslPolicyErrors.None; };

            // The light theme is used whatever the device theme is.
            Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Light;

            InternetConnectGetPost.Enabled();

            // These preferences are rewritten on every start, so values saved elsewhere under
            // these keys never survive a restart. The setting VALLAZA_SHOP_URL points the app at
            // another shop server.
            Preferences.Set("phone_call", @"tel:+7(000)00-00-00");
            Preferences.Set("link_main", Environment.GetEnvironmentVariable("VALLAZA_SHOP_URL") ?? "https://shop.example/");
            MainPage = new MainPage();

            // This needs MainPage from the line above. The cast throws InvalidCastException if its
            // Detail is not a NavigationPage.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.SetPrefersLargeTitles(
                   ((NavigationPage)((MainPage)MainPage).Detail)
                   .On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

        }

        protected override void OnStart ()
        {
            
        }

        protected override void OnSleep ()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume ()
        {
            // Handle when your app resumes
        }

        #region Constants

        public static class Constants
        {
            public const string csDataBaseName_newbd = "database_Vallaza_newbd.db";
        }

        #endregion

        #region Interfaces

        public interface ISQLiteConnector
        {
            SQLite.SQLiteAsyncConnection GetConnection();
        }

        public interface INativeHttpMessageHandlerProvider
        {
            HttpMessageHandler Get();
        }

        public interface IFirebaseAuthenticator
        {
            // firebase methods
            Task<string> LoginWithEmailPassword(string email, string password);
        }

        public interface ICloseApplication
        {
            void closeApplication();
        }

        #endregion
    }
}
