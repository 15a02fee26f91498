/*
 * Places one pipe-accessory valve in a room inside a single transaction group. It looks up the
 * valve family symbol by category and name, then activates it if needed. It asks GlobeValueUtil
 * for a placement point and rotation angle, and creates the instance at that point on the room's
 * level. Each connector's radius is set, and the instance is turned about a vertical axis.
 * Problems are reported to the caller through the two output builders rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.GlobeValue;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils
{
    public class CreateGlobeValueUtil
    {
        /// <summary>
        /// Fills cathMessage with technical error details and userMessage with user-facing text;
        /// callers read both builders to learn the outcome, since nothing is returned.
        /// </summary>
        public void CreateGlobeValueInstance(Document Doc, Room room, List<Curve> curves, XYZ doorPoint, int girdSpaacindDis, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            StringBuilder placeCathMessage = null;
            StringBuilder placeUserMessage = null;
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "创建"))
            {
                transactionGroup.Start();
                {
                    try
                    {
                        FamilySymbol symbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "截止阀");
                        if (symbol == null)
                        {
                            userMessage.AddLine("请查看,项目中是否包含截止阀的族!");
                            return;
                        }
                        // Revit requires a family symbol to be active before instances of it can
                        // be created, so activation gets its own committed transaction first.
                        if (symbol.IsActive == false)
                        {
                            using (Transaction ts = new Transaction(Doc, "激活族"))
                            {
                                ts.Start();
                                symbol.Activate();
                                ts.Commit();
                            }
                        }
                        Level level = room.Level;
                        // The placement helper reports its problems through the two ref builders;
                        // any text in either stops the method before anything is created, and that
                        // text is copied to the outputs.
                        GlobeValueEntity globeValueEntity = new GlobeValueUtil().GlobeValuePlaceXyz(Doc, room, curves, doorPoint, girdSpaacindDis, ref placeCathMessage, ref placeUserMessage);
                        if (placeCathMessage.Length > 0 || placeUserMessage.Length > 0)
                        {
                            userMessage.AddLine(placeUserMessage);
                            cathMessage.AddLine(placeCathMessage);
                            return;
                        }
                        FamilyInstance instance = null;
                        using (Transaction tran = new Transaction(Doc, "创建"))
                        {
                            tran.Start();
                            // Creates the instance at the computed point on the room's level,
                            // passing a fixed offset value to the helper.
                            instance = WaterFamilyInstance.CreateInstance(Doc, globeValueEntity.PlaceXyz, symbol, level, 0.98425196850393704);
                            tran.Commit();
                        }
                        using (Transaction tran = new Transaction(Doc, "选择"))
                        {
                            tran.Start();
                            foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                            {
                                // Revit stores lengths internally in feet, so the 10 mm radius is
                                // converted before assignment to every connector.
                                connector.Radius = JtUnitConversion.MmToFoot(10);
                            }
                            // Rotation axis is a line through the placement point along Z; the
                            // entity's angle is converted to radians before rotating.
                            Line line = JtXYZ.GetAxisRotation(globeValueEntity.PlaceXyz, XYZ.BasisZ);
                            ElementTransformUtils.RotateElement(Doc, instance.Id, line, JtUnitConversion.AngleToRadian(globeValueEntity.RotationAngle));
                            tran.Commit();
                        }
                        if (instance != null)
                        {
                            userMessage.AddLine("截止阀创建成功! ");
                        }
                    }
                    catch (Exception exp)
                    {
                        // Any exception from lookup, placement or creation lands here: details go
                        // to cathMessage, a failure note to userMessage.
                        cathMessage.AddLine(JtException.ExceptionMessage(exp, null));
                        userMessage.AddLine("截止阀创建失败 ");
                    }
                }
                // Assimilate merges the inner transactions into one undo step for the user.
                transactionGroup.Assimilate();
            }
        }

    }
}
