// Stand-in for the host's plug-in loader, part of the host's interface assembly (see Interface.cs).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenvaza.Interface.v1.ApplicationLogger;

namespace Fenvaza.Interface.v1.Factory
{
    public static class FenvazaFactory
    {
        /// <summary>Loads the plug-in assembly at the path and creates its public IFenvaza implementation.</summary>
        public static IFenvaza Create(string implementationPath, IApplicationLogger applicationLogger = null)
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(implementationPath));
            var type = assembly.GetExportedTypes().Single(t => typeof(IFenvaza).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
            return (IFenvaza)(applicationLogger == null
                ? Activator.CreateInstance(type)
                : Activator.CreateInstance(type, applicationLogger));
        }
    }
}
