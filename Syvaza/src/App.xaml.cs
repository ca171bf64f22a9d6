/*
 * Sets up the Xamarin.Forms application around an Autofac container. The constructor builds the
 * container from shared registrations plus the platform modules passed in, then initializes
 * purchasing and the XAML. OnStart turns on App Center analytics and crash reporting and asks the
 * navigation service for the main page. OnStart resolves from Container, so it relies on the
 * constructor having already set it.
 */
using Autofac;
using Autofac.Core;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syvaza.Purchase;
using Syvaza.Services;
using Syvaza.SaveFile;
using Syvaza.UI;
using Syvaza.UI.Converters;
using Syvaza.UI.Components;
using Syvaza.UI.Pages;
using Syvaza.UI.Popup;
using Syvaza.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syvaza.Services.Interfaces;

namespace Syvaza
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Casts Application.Current, so it throws if the running application is not this class.
        /// </summary>
        public static App Instance => (App)Application.Current;

        /// <summary>
        /// Service container
        /// </summary>
        private IContainer container;
        public IContainer Container
        {
            get => container;
            private set
            {
                // Assigning the same container again raises no PropertyChanged notification.
                if (Equals(container, value))
                {
                    return;
                }

                container = value;
                OnPropertyChanged(nameof(Container));
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The secrets are keyed per platform, so one call covers both Android and iOS.
            AppCenter.Start("android=<android-app-secret>;" +
                  "ios=<ios-app-secret>",
                  typeof(Analytics), typeof(Crashes));
            
            // The navigation service is a singleton, so this is the same instance every other
            // resolver receives.
            Container.Resolve<INavigationService>().SetMainPage(NavigationId.MainPageId, null, true);
        }

        public App(IModule[] platformModules)
        {
            // The container is built first in the constructor, so it exists before any later step
            // in the constructor and before OnStart.
            Container = CreateContainer(platformModules);
            PurchaseManager.Init();
            InitializeComponent();
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Reads a flag persisted in Application.Properties. It returns false when the key is
        /// missing, and the cast throws if the stored value is not a bool.
        /// </summary>
        internal static bool IsBought()
        {
            const string key = "IsBought";
            var result = false;

            if (Application.Current.Properties.ContainsKey(key))
            {
                result = (bool)Application.Current.Properties[key];
            }

            return result;
        }

        /// <summary>
        /// Pages and view models use Autofac's default lifetime, so each resolve gives a new
        /// instance. Services are registered as SingleInstance and shared by everything that
        /// resolves them.
        /// </summary>
        public IContainer CreateContainer(IModule[] platformSpecificModules)
        {
            var containerBuilder = new ContainerBuilder();

            //Pages
            containerBuilder.RegisterType<HomePage>().AsSelf();
            containerBuilder.RegisterType<HomePageViewModel>().AsSelf();

            containerBuilder.RegisterType<EditProjectPage>().AsSelf();
            containerBuilder.RegisterType<EditProjectPageViewModel>().AsSelf();

            containerBuilder.RegisterType<NewProjectPage>().AsSelf();
            containerBuilder.RegisterType<NewProjectPageViewModel>().AsSelf();

            containerBuilder.RegisterType<FloorPage>().AsSelf();
            containerBuilder.RegisterType<FloorPageViewModel>().AsSelf();

            containerBuilder.RegisterType<EditLevelPage>().AsSelf();
            // EditLevelPage and EditLevelPopup are resolved with a plain object as their view model.
            containerBuilder.RegisterType<object>().AsSelf();
            containerBuilder.RegisterType<EditLevelViewModel>().AsSelf();
            containerBuilder.RegisterType<EditLevelView>().AsSelf();
            containerBuilder.RegisterType<EditLevelPopup>().AsSelf();

            containerBuilder.RegisterType<LevelListPopup>().AsSelf();
            containerBuilder.RegisterType<LevelListViewModel>().AsSelf();

            containerBuilder.RegisterType<EditScanPopup>().AsSelf();
            containerBuilder.RegisterType<EditScanPopupViewModel>().AsSelf();

            // Services
            containerBuilder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            containerBuilder.RegisterType<ProjectService>().As<IProjectService>().SingleInstance();
            containerBuilder.RegisterType<DatabaseRepository>().As<IRepository>().SingleInstance();
            containerBuilder.RegisterType<MapService>().As<IMapService>().SingleInstance();
            containerBuilder.RegisterType<ShareManager>().As<IShareManager>().SingleInstance();

            // Platform modules are registered after the shared services, and in Autofac the last
            // registration for a service wins when it is resolved, so a module can replace a
            // default here.
            foreach (var platformModule in platformSpecificModules)
            {
                containerBuilder.RegisterModule(platformModule);
            }


            return containerBuilder.Build();
        }
    }
}
