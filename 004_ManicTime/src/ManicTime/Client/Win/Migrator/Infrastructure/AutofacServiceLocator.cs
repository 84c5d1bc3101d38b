using Autofac;
using Finkit.ManicTime.Shared.Ioc;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public class AutofacServiceLocator : IServiceLocator
    {
        private readonly IComponentContext context;

        public AutofacServiceLocator(IComponentContext context)
        {
            this.context = context;
        }

        public T GetInstance<T>() where T : class
        {
            return context.Resolve<T>();
        }
    }
}
