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

        public Document OpenDocumentFile(string modelPath) => Document.Open(this, modelPath);

        /// <summary>Raised after a document changes (not raised by the stand-in, which has no user edits to report).</summary>
        public event EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs> DocumentChanged;

        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>The shared parameter file's path; the file itself is kept in memory.</summary>
        public string SharedParametersFilename { get; set; } = "";
        private DefinitionFile sharedParameters;

        /// <summary>The shared parameter file (null while no file name is set).</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) ? null : sharedParameters ?? (sharedParameters = new DefinitionFile(SharedParametersFilename));
    }
}
