using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Example;
using Newtonsoft.Json.Linq;
using ObnoRex.RevitCommon.ExternalEventHelper;
using Xunit;

// The host's dialogs and the desktop are shared by all tests: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObnoRex.ResidentialWaterMonomer.Tests
{
    /// <summary>Runs the add-in the way the example host does, from the example's output folder.</summary>
    public static class AddIn
    {
        private static Host host;

        public static string Folder
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "example"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "example", "bin", "Debug", "net48");
            }
        }

        /// <summary>The host, started once with the add-in's application.</summary>
        public static Host Host => host ?? (host = new Host(Path.Combine(Folder, "ObnoRex.ResidentialWaterMonomer.addin")));

        public static string Model(string name) => Path.Combine(Folder, "models", name);

        /// <summary>The add-in's type of that full name (the host loads the add-in).</summary>
        public static Type Type(string fullName)
        {
            _ = Host;
            return AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "ObnoRex.ResidentialWaterMonomer").GetType(fullName, true);
        }

        /// <summary>A copy of a model with a change made to its JSON, in a temporary file.</summary>
        public static string ModelWith(string name, Action<JObject> change)
        {
            var o = JObject.Parse(File.ReadAllText(Model(name)));
            change(o);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-" + name);
            File.WriteAllText(path, o.ToString());
            return path;
        }

        /// <summary>A command as the host makes it, on the model (a name, or the path of a changed copy) opened and made active, the picks queued and no answers left.</summary>
        private static (IExternalCommand cmd, UIDocument uidoc) Open(string model, string shortName, object[] picks)
        {
            var type = Type(Host.Commands.First(c => c.EndsWith("." + shortName)));
            var uidoc = new UIApplication(new Autodesk.Revit.ApplicationServices.Application()).OpenAndActivateDocument(Model(model));
            foreach (var p in picks) uidoc.Selection.Picks.Enqueue(p);
            TaskDialog.Answers.Clear();
            return ((IExternalCommand)Activator.CreateInstance(type), uidoc);
        }

        /// <summary>Runs a command as the host does, keeping the command object for the work its window raises.</summary>
        public static (object cmd, UIDocument uidoc) Start(string model, string shortName, params object[] picks)
        {
            var (cmd, uidoc) = Open(model, shortName, picks);
            string message = "";
            Assert.Equal(Result.Succeeded, cmd.Execute(new ExternalCommandData(uidoc.Application), ref message, new ElementSet()));
            return (cmd, uidoc);
        }

        /// <summary>
        /// Runs a command as the host does, up to its window: WPF cannot load under Mono, so the DoWork that builds the
        /// window does not run. Returns the command and its document.
        /// </summary>
        public static (object cmd, UIDocument uidoc) StartUpToWindow(string model, string shortName, params object[] picks)
        {
            var (cmd, uidoc) = Open(model, shortName, picks);
            string message = "";
            var ex = Assert.ThrowsAny<Exception>(() => cmd.Execute(new ExternalCommandData(uidoc.Application), ref message, new ElementSet()));
            Assert.Contains("PresentationFramework", ex.Message);
            return (cmd, uidoc);
        }

        /// <summary>A window's button: the registered handler is given the target's method and raised, and Revit, once idle, runs it.</summary>
        public static void Press(UIApplication app, ExternalEventHandlerBase handler, object target, string method)
        {
            handler.ClearExecutedDelegate();
            handler.ExecutedDelegate = (ExecutedDelegate)Delegate.CreateDelegate(typeof(ExecutedDelegate), target, method);
            handler.TriggerExecute();
            ExternalEvent.RunPending(app);
        }

        public static JObject Element(JObject model, int id) => ((JArray)model["elements"]).Cast<JObject>().First(e => (int)e["id"] == id);

        /// <summary>A report the add-in wrote to the desktop (the name the code joins with a backslash).</summary>
        public static string Desktop(string fileName)
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            var plain = Path.Combine(desktop, fileName);
            return File.Exists(plain) || !File.Exists(desktop + "\\" + fileName) ? plain : desktop + "\\" + fileName;
        }

        /// <summary>The text of a .docx, its table cells separated by '|'.</summary>
        public static string DocxText(string path)
        {
            using (var zip = ZipFile.OpenRead(path))
            using (var reader = new StreamReader(zip.GetEntry("word/document.xml").Open()))
            {
                var xml = reader.ReadToEnd().Replace("</w:tc>", "|");
                return Regex.Replace(xml, "<[^>]+>", "");
            }
        }
    }
}
