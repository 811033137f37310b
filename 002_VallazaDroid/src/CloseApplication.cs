/*
 * Closes the app for shared code by finishing the current Forms activity and the same-affinity
 * activities beneath it in its task.
 */
using Vallaza.Droid;
using static Vallaza.App;
using Xamarin.Forms;
[assembly: Dependency(typeof(CloseApplication))]
namespace Vallaza.Droid
{
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            var activity = (Android.App.Activity)Forms.Context;
            activity.FinishAffinity();
        }
    }
}
