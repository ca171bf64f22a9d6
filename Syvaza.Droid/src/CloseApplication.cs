/*
 * Closes the app by finishing the activity stack, then killing the process.
 */
using Android.OS;
using Syvaza.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(CloseApplication))]
namespace Syvaza.Droid
{
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            var activity = (Android.App.Activity)Forms.Context;
            activity.FinishAffinity();
            // Killing its own process stops anything still running after the activities finish.
            Process.KillProcess(Process.MyPid());
        }
    }
}
