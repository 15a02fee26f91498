using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.FireCoverage.Entity
{
    /// <summary>One hydrant whose coverage is asked for: where it stands, in which plan, and the outline (closed curves) its hose can be laid in.</summary>
    public class FireHydrantInfo
    {
        public FireHydrantInfo(ExternalCommandData commandData, XYZ point, ViewPlan viewPlan, List<Curve> boundary, CoverData coverData)
        {
            CommandData = commandData;
            Point = point;
            ViewPlan = viewPlan;
            Boundary = boundary;
            CoverData = coverData;
        }

        public ExternalCommandData CommandData { get; set; }

        public XYZ Point { get; set; }

        public ViewPlan ViewPlan { get; set; }

        public List<Curve> Boundary { get; set; }

        public CoverData CoverData { get; set; }
    }
}
