using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;

namespace ObnoRex.Wrap
{
    /// <summary>
    /// The base of the add-in's application. At start-up it lets the assemblies that ship beside the
    /// add-in (in the folder GetAppDllLocation names) be found when loaded, then runs DoStart.
    /// </summary>
    public abstract class YjExtApplication : IExternalApplication
    {
        /// <summary>The folder the add-in was installed in.</summary>
        public static string AppLocation { get; private set; }

        public Result OnStartup(UIControlledApplication application)
        {
            AppLocation = GetAppDllLocation();
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromAppLocation;
            DoStart(application);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveFromAppLocation;
            return Result.Succeeded;
        }

        private static Assembly ResolveFromAppLocation(object sender, ResolveEventArgs args)
        {
            var file = Path.Combine(AppLocation, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }

        public abstract void DoStart(UIControlledApplication application);

        protected abstract string GetAppDllLocation();
    }
}
