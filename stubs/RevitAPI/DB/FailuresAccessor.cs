// Stand-in for the Revit API (Autodesk.Revit.DB): FailuresAccessor, plain, for running the add-in outside Revit; the stand-in raises no failures, so the list is empty.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FailuresAccessor
    {
        internal FailuresAccessor() { }
        public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>();
        public void DeleteWarning(FailureMessageAccessor failure) { }
    }
}
