using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtOptions
    {
        /// <summary>Geometry options; a detail level of Undefined keeps the default and a view, when given, takes precedence.</summary>
        public static Options SetOptions(bool computeReferences, bool includeNonVisibleObjects, ViewDetailLevel detailLevel, View view)
        {
            var options = new Options { ComputeReferences = computeReferences, IncludeNonVisibleObjects = includeNonVisibleObjects };
            if (view != null) options.View = view;
            else if (detailLevel != ViewDetailLevel.Undefined) options.DetailLevel = detailLevel;
            return options;
        }

        /// <summary>Geometry options at a detail level, with no view.</summary>
        public static Options SetOptions(bool computeReferences, bool includeNonVisibleObjects, ViewDetailLevel detailLevel) =>
            SetOptions(computeReferences, includeNonVisibleObjects, detailLevel, null);
    }
}
