using Autofac;
using Syvaza.Droid.Services;
using Syvaza.Services.Interfaces;

namespace Syvaza.Droid
{
    /// <summary>
    /// The Android registrations, added to the app's container after the shared ones.
    /// </summary>
    public class PlatformModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PlatformService>().As<IPlatformService>().SingleInstance();
        }
    }
}
