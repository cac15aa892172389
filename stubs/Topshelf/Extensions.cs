// Stand-in for the Topshelf.Ninject and Topshelf.Common.Logging packages, which this machine's
// package registry does not serve.
namespace Topshelf.Ninject
{
    using global::Ninject;
    using global::Ninject.Modules;

    public static class NinjectExtensions
    {
        private static IKernel _kernel;

        public static void UseNinject(this HostConfigurator configurator, params INinjectModule[] modules)
        {
            _kernel = new StandardKernel(modules);
        }

        public static void ConstructUsingNinject<T>(this ServiceConfigurator<T> configurator) where T : class
        {
            configurator.ConstructUsing(() => _kernel.Get<T>());
        }
    }
}

namespace Topshelf.Common.Logging
{
    using global::Common.Logging;

    public static class CommonLoggingExtensions
    {
        /// <summary>
        /// Sends the host's own messages through Common.Logging instead of the console.
        /// </summary>
        public static void UseCommonLogging(this HostConfigurator configurator)
        {
            configurator.Log = LogManager.GetLogger("Topshelf").Info;
        }
    }
}
