// Stand-in for the Revit API (Autodesk.Revit.DB): ProjectInfo, plain, for running the add-in outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The project information element; its parameters come from the model file.</summary>
    public class ProjectInfo : Element
    {
        protected internal ProjectInfo() { CategoryValue = BuiltInCategory.OST_ProjectInformation; }

        public string Number
        {
            get => get_Parameter(BuiltInParameter.PROJECT_NUMBER)?.AsString();
            set => (get_Parameter(BuiltInParameter.PROJECT_NUMBER) ?? AddParameter(BuiltInParameter.PROJECT_NUMBER.ToString(), StorageType.String, null)).Set(value);
        }
    }
}
