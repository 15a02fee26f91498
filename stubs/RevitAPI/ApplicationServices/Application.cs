// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices): Application, plain, for running the add-in outside Revit.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The Revit session: opens model files (the stand-in's JSON form).</summary>
    public class Application
    {
        public string VersionNumber => "2018";
        public string VersionName => "Autodesk Revit 2018";
        public string Username => Environment.UserName;
        public string Language => "Chinese_Simplified";

        /// <summary>The length below which Revit refuses a curve, in feet.</summary>
        public double ShortCurveTolerance => Curve.ShortCurveTolerance;

        public Document OpenDocumentFile(string modelPath) => Document.Open(this, modelPath);

        /// <summary>Raised after each transaction that changed a document is committed.</summary>
        public event System.EventHandler<DB.Events.DocumentChangedEventArgs> DocumentChanged;

        internal void OnDocumentChanged(DB.Events.DocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);

        /// <summary>The family library folders by name; none are set up outside Revit.</summary>
        public System.Collections.Generic.IDictionary<string, string> GetLibraryPaths() => new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>The shared parameter file of the session (none at first).</summary>
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The shared parameter file, or null when none is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !System.IO.File.Exists(SharedParametersFilename) ? null : new DefinitionFile(SharedParametersFilename);

        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
    }
}


