/*
 * Ninject bindings: each injected ILog is a logger named for the type that receives it, and
 * WinService resolves to itself.
 */
namespace v275Service {
    using Common.Logging;
    using Ninject.Modules;
    using v275Service.Service;
    internal class IocModule : NinjectModule{
        public override void Load() {
            Bind<ILog>().ToMethod(ctx => LogManager.GetLogger(ctx.Request.ParentContext.Request.Service));
            Bind<WinService>().ToSelf();
        }
    }
}
