/*
 * Registers loading, conversion and serialization services, and discovers type converter factories
 * by scanning assemblies. The assembly list combines the current app domain with the executable's
 * folder and is fixed when Load runs.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autofac;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Reflection;
using SeldaVik.Player.Composition.Factories;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Serialization;

namespace SeldaVik.Player.BootStrap.Modules
{
    public class LoaderModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var lister = new AssemblyLister();
            lister.AddDomain();
            lister.AddFolder(System.IO.Path.GetDirectoryName(Application.ExecutablePath), false);

            builder.RegisterType<StringParameterConverter>().SingleInstance();
            builder.RegisterType<NodeInstanceFactory>().As<INodeInstanceProvider>();

            builder.RegisterType<AppNodeLister>().SingleInstance().As<IGlobalNodeLister>();


            builder.RegisterType<NodeInstanceFactory>().As<INodeInstanceProvider>();
            builder.RegisterType<TypeConverterRegistry>().SingleInstance();
            builder.RegisterType<TypeRegistry>().SingleInstance();

            // One SerializationService instance answers for the class itself and for every
            // interface it implements.
            builder.RegisterType<SerializationService>()
                .AsImplementedInterfaces().AsSelf().SingleInstance();


            // Every concrete class assignable to ITypeConverterFactory in those assemblies is
            // registered as that interface, so resolving a collection of factories yields one
            // instance of each.
            builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
                .Where(t =>
                typeof(ITypeConverterFactory).IsAssignableFrom(t) &&
                t.IsClass && !t.IsAbstract
                ).As<ITypeConverterFactory>();
        }
    }
}
