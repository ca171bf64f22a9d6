using Android.App;
using Android.Content.PM;
using Android.OS;
using Autofac.Core;

namespace Syvaza.Droid
{
    /// <summary>
    /// The launcher activity: starts Forms and loads the shared app with the Android module. Forms'
    /// AppCompat activity sets its own toolbar, so the theme must be an AppCompat one without an
    /// action bar.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/Theme.AppCompat.Light.NoActionBar",
        MainLauncher = true, Exported = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// The running activity; null until the first OnCreate.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Instance = this;
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(new IModule[] { new PlatformModule() }));
        }
    }
}
