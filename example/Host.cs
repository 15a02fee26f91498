using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;

namespace Example
{
    /// <summary>What one run of a command gave.</summary>
    public class RunResult
    {
        public Result Result;
        public string Message;
        public List<string> Dialogs = new List<string>();
        public List<JObject> Added = new List<JObject>(), Changed = new List<JObject>();
        public List<int> Deleted = new List<int>();
        public Document Document;
    }

    /// <summary>
    /// Plays Revit's part: reads the add-in manifest, loads the add-in and starts its application,
    /// opens a model file, runs one command with the picks given, and reports what it changed.
    /// </summary>
    public class Host
    {
        private readonly XElement manifest;
        private readonly string folder;
        private readonly Assembly addIn;
        public IExternalApplication Application { get; }

        public Host(string manifestPath)
        {
            folder = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            manifest = XElement.Load(manifestPath);
            var app = manifest.Elements("AddIn").First(a => (string)a.Attribute("Type") == "Application");
            addIn = Assembly.LoadFrom(Path.Combine(folder, (string)app.Element("Assembly")));
            Application = (IExternalApplication)Activator.CreateInstance(addIn.GetType((string)app.Element("FullClassName"), true));
            var started = Application.OnStartup(new UIControlledApplication());
            Console.WriteLine("[Start] " + app.Element("FullClassName").Value + ": " + started);
        }

        /// <summary>The commands the manifest registers, by full class name.</summary>
        public IEnumerable<string> Commands =>
            manifest.Elements("AddIn").Where(a => (string)a.Attribute("Type") == "Command").Select(a => (string)a.Element("FullClassName"));

        /// <summary>
        /// Runs a command (its full or short class name) on a model file. Picks: an element id
        /// ("123"), a point in feet ("x,y,z"), or "|" ending one PickObjects call. Answers: the TaskDialog results to give, in order.
        /// </summary>
        public RunResult Run(string modelPath, string command, IEnumerable<string> picks = null, IEnumerable<TaskDialogResult> answers = null)
        {
            var name = Commands.FirstOrDefault(c => c == command || c.EndsWith("." + command))
                ?? throw new ArgumentException("The manifest registers no command " + command);
            var uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            var uidoc = uiapp.OpenAndActivateDocument(modelPath);
            foreach (var p in picks ?? Enumerable.Empty<string>())
            {
                if (p == "|") { uidoc.Selection.Picks.Enqueue(Autodesk.Revit.UI.Selection.Selection.EndOfPicks); continue; }
                var parts = p.Split(',');
                uidoc.Selection.Picks.Enqueue(parts.Length == 3 ? new XYZ(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture)) : new ElementId(int.Parse(p)));
            }
            TaskDialog.Answers.Clear();
            foreach (var a in answers ?? Enumerable.Empty<TaskDialogResult>()) TaskDialog.Answers.Enqueue(a);
            var before = Snapshot(uidoc.Document);
            var shown = TaskDialog.Shown.Count;

            var cmd = (IExternalCommand)Activator.CreateInstance(addIn.GetType(name, true));
            var result = new RunResult { Document = uidoc.Document };
            string message = "";
            try { result.Result = cmd.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet()); }
            catch (Exception e)
            {
                // Revit ends a command that throws: cancelled where the user pressed Esc, else failed with the
                // exception shown. What it committed stays; a transaction it left open is rolled back.
                uidoc.Document.RollBackOpenTransaction();
                result.Result = e is Autodesk.Revit.Exceptions.OperationCanceledException ? Result.Cancelled : Result.Failed;
                if (result.Result == Result.Failed) TaskDialog.Show(command, message = e.GetType().Name + ": " + e.Message);
            }
            result.Message = message;
            // Revit runs the external events a modeless window raised once the command has returned.
            ExternalEvent.RunPending(uiapp);
            result.Dialogs = TaskDialog.Shown.Skip(shown).ToList();

            var after = Snapshot(uidoc.Document);
            foreach (var e in after)
            {
                if (!before.TryGetValue(e.Key, out var old)) result.Added.Add(e.Value);
                else if (!JToken.DeepEquals(old, e.Value)) result.Changed.Add(e.Value);
            }
            result.Deleted = before.Keys.Where(k => !after.ContainsKey(k)).ToList();
            return result;
        }

        private static Dictionary<int, JObject> Snapshot(Document doc) =>
            ((JArray)doc.ToJson()["elements"]).Cast<JObject>().ToDictionary(o => (int)o["id"]);

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: mono Example.exe <manifest.addin> <model.json> <Command> [pick ...] [--answer Result] [--save out.json]");
                return 2;
            }
            var picks = new List<string>();
            var answers = new List<TaskDialogResult>();
            string save = Path.ChangeExtension(args[1], ".out.json");
            for (int i = 3; i < args.Length; i++)
            {
                if (args[i] == "--answer") answers.Add((TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), args[++i]));
                else if (args[i] == "--save") save = args[++i];
                else picks.Add(args[i]);
            }
            var host = new Host(args[0]);
            var r = host.Run(args[1], args[2], picks, answers);
            Console.WriteLine("[Result] " + r.Result + (string.IsNullOrEmpty(r.Message) ? "" : ": " + r.Message));
            foreach (var e in r.Added) Console.WriteLine("[Added] " + Describe(e));
            foreach (var e in r.Changed) Console.WriteLine("[Changed] " + Describe(e));
            foreach (var id in r.Deleted) Console.WriteLine("[Deleted] " + id);
            r.Document.SaveAs(save);
            Console.WriteLine("[Saved] " + save);
            return r.Result == Result.Failed ? 1 : 0;
        }

        private static string Describe(JObject e)
        {
            return e.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
