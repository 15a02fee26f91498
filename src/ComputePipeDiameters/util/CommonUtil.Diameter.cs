using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util
{
    /// <summary>
    /// The part of CommonUtil that the diameter and drawing commands use besides the network walk
    /// (MainGetConnectorPipe, in the other piece).
    /// </summary>
    public static partial class CommonUtil
    {
        /// <summary>
        /// Sizes a supply pipe from the fixture load (supply equivalents) it carries
        /// (WaterPipe.GetSupplyDiameter): the diameter is written to "新管径" (mm) where the pipe has
        /// it and set as its diameter. A load of 0 leaves the pipe as it is.
        /// </summary>
        public static void SetPipeDiameterPar1(Element element, Element parent, double equivalent, List<ParentPipe> parentPipes)
        {
            if (!(element is Pipe pipe) || equivalent <= 0) return;
            var dn = WaterPipe.GetSupplyDiameter(equivalent);
            pipe.LookupParameter("新管径")?.Set((double)dn);
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(dn.MmToFoot());
        }

        /// <summary>
        /// Names the risers of one system: for the stacks that start at the given instances (vent
        /// caps, air valves, roof drains), every vertical pipe of the system whose name holds
        /// typeName, standing under an instance, gets "管道名称" = its system name + "L" + a number,
        /// the stacks numbered left to right. Creates the shared parameter "管道名称" first when the
        /// pipes lack it (each system of a drawing is named in turn).
        /// </summary>
        public static void AddParameter(Document doc, UIDocument uiDoc, List<FamilyInstance> instances, string typeName, out StringBuilder errorMessage)
        {
            errorMessage = new StringBuilder();
            try
            {
                instances = instances.Where(x => x.MEPModel != null).ToList();
                if (instances.Count == 0) return;
                var risers = new Dictionary<int, List<Pipe>>();
                foreach (var instance in instances)
                {
                    var connector = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault();
                    var point = instance.GetPoint().UniteZ(0);
                    foreach (var parent in MainGetConnectorPipe(connector, new List<ParentPipe>()))
                    {
                        if (!(parent.Element is Pipe pipe)) continue;
                        if (!pipe.GetParameter("系统类型").AsValueString().Contains(typeName)) break;
                        var line = pipe.GetCurve().GetLine();
                        if (line.Direction.Normalize().CrossProduct(XYZ.BasisZ).IsZeroLength() && line.GetEvaluate().UniteZ(0).IsEqual(point, 0.001))
                        {
                            if (!risers.ContainsKey(instance.Id.IntegerValue)) risers[instance.Id.IntegerValue] = new List<Pipe>();
                            risers[instance.Id.IntegerValue].Add(pipe);
                        }
                    }
                }
                if (risers.Count == 0) return;
                if (risers.Values.First().First().GetParameter("管道名称") == null)
                {
                    JtParameter.CreateSharInfo(doc.Application, doc, "管道名称", new[] { BuiltInCategory.OST_PipeCurves }, ParameterType.Text, BuiltInParameterGroup.INVALID, SoftWareType.RevitSoftware, out StringBuilder message, true);
                    errorMessage.Append(message);
                }
                using (var transaction = new Transaction(doc, "赋值"))
                {
                    transaction.Start();
                    var i = 0;
                    foreach (var stack in risers.Values.OrderBy(x => x.First().GetCurve().GetLine().Origin.X).ThenBy(x => x.First().GetCurve().GetLine().Origin.Y))
                    {
                        i++;
                        foreach (var pipe in stack)
                            pipe.GetParameter("管道名称")?.Set(pipe.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM).AsString() + "L" + i);
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                errorMessage.AddLine(e.ExceptionMessage("管道名称"));
            }
        }
    }
}
