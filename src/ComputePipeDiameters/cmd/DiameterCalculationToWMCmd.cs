/*
 * Sets drainage pipe diameters from the fixtures found downstream of a room the user picks. DoWork
 * asks for a room and runs DiameterCalculation inside one transaction group, so every diameter
 * change is merged into a single undo step. DiameterCalculation first finds starting connectors in
 * one of two ways. When SewageVentRiserCmd.RevitDateGet records a pipe id other than 1, they are
 * taken from the tee or cross fitting at that pipe's start. Otherwise the start is the inner end
 * of a horizontal sewage pipe that leaves the room. From each connector it walks the tree returned
 * by CommonUtil.MainGetConnectorPipe, counts fixture units below each horizontal pipe and writes a
 * 100 mm or 75 mm diameter, with GetRoomPipes supplying the elements searched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.CreatePipes;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.Utils;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.cmd
{
    /// <summary>
    /// Manual mode is needed because DiameterCalculation starts and commits its own transactions
    /// for each diameter change.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class DiameterCalculationToWMCmd : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
            // Only rooms pass the selection filter; cancelling the pick throws out of DoWork
            // before any transaction starts.
            Reference reference = UIDoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, JtFilter.GetSelectFilter(FilterType.Room), "请选择开始房间");
            Room room = Doc.GetElement(reference.ElementId) as Room;

            using (TransactionGroup tg = new TransactionGroup(Doc, "推算管径"))
            {
                tg.Start();
                DiameterCalculation(Doc, room);
                // Assimilate merges the per-pipe transactions committed inside the group into one
                // undoable entry.
                tg.Assimilate();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns every element whose bounding box meets a box spanning the room's plan extent and
        /// a height band around the view's level elevation. It returns null if any step throws,
        /// with the exception text in cathMessage and a short label in userMessage; callers here
        /// pass the same variable for both, so only the second builder is kept.
        /// </summary>
        public List<Element> GetRoomPipes(Element room, Document Doc, Autodesk.Revit.DB.View view, double upOffset, double bottomOffset, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<Element> elementsReturn = null;

            try
            {
                BoundingBoxXYZ bounding = room.get_BoundingBox(view);
                Level level = view.GenLevel;
                Parameter param = level.GetParameter("立面");
                // Level elevation in internal feet; the height band is measured from this value.
                double baseOffset = param.AsDouble();

                // upOffset extends the box below the elevation and bottomOffset above it; e.g.
                // elevation 3000 mm, upOffset 400 mm and bottomOffset 0 give a band from 2600 mm
                // to 3000 mm.
                XYZ p1 = new XYZ(bounding.Min.X, bounding.Min.Y, baseOffset - upOffset);
                XYZ p2 = new XYZ(bounding.Max.X, bounding.Max.Y, baseOffset + bottomOffset);

                Outline temOutline = new Outline(p1, p2);
                BoundingBoxIntersectsFilter intersectsFilter = new BoundingBoxIntersectsFilter(temOutline);

                FilteredElementCollector colletor = new FilteredElementCollector(Doc);
                // No category filter is applied: pipes, fittings and fixtures all come back, and
                // callers sort them by type.
                elementsReturn = colletor.WherePasses(intersectsFilter).ToList();
            }
            catch (Exception ex)
            {
                cathMessage.AddLine(ex.ExceptionMessage(null));
                userMessage.AddLine("获取房间元素集合");
            }

            return elementsReturn;
        }


        /// <summary>
        /// Needs a placed room and a plan view from GetViewPlan for the search box. Diameters are
        /// written through the "直径" parameter, each inside its own transaction.
        /// </summary>
        public void DiameterCalculation(Document Doc, Room room)
        {
            ViewPlan plan = room.GetViewPlan(Doc, null, "给排水建模", null);

            //与污水立管连接的第一个管段
            Pipe pipeVert = null;
            List<Connector> connectors = new List<Connector>();
            #region 接入污水立管的第一个管道的管径计算
            SewageVentRiserCmd.RoomPipingInformation roomPipingInformation = new SewageVentRiserCmd.RoomPipingInformation();

            SewageVentRiserCmd.RevitDateGet(Doc, room.Id, roomPipingInformation);
            #region 三通

            // The recorded id string must parse as an integer, or int.Parse throws here and again
            // below.
            if (roomPipingInformation.pipeId != null && int.Parse(roomPipingInformation.pipeId) != 1)
            {
                //三通拐点之后的管段连接的设备件件数
                List<Element> allElement = GetRoomPipes(room, Doc, plan, 400.MmToFoot(), 0, out StringBuilder builder, out builder);
                // The recorded pipe's start point is used as the point where it meets its tee or
                // cross.
                pipeVert = Doc.GetElement(new ElementId(int.Parse(roomPipingInformation.pipeId))) as Pipe;
                XYZ threeXYZ = (pipeVert as Pipe).GetCurve().GetLine().GetEndPoint(0);
                //当前管段所属的三通
                FamilyInstance familyMI = null;
                foreach (Element element in allElement)
                {
                    if (element is FamilyInstance)
                    {
                        FamilyInstance familyInstance = element as FamilyInstance;
                        if (familyInstance.Symbol.FamilyName.Contains("三通") || familyInstance.Symbol.FamilyName.Contains("四通"))
                        {
                            ConnectorSet connectors1 = familyInstance.MEPModel.ConnectorManager.Connectors;
                            bool jump = false;
                            foreach (Connector connector in connectors1)
                            {
                                // UniteZ puts the connector's own Z into the point, so the match
                                // ignores height and only compares plan position within a
                                // tolerance of 0.001.
                                if (connector.Origin.IsEqual(threeXYZ.UniteZ(connector.Origin.Z), 0.001) )
                                {
                                    familyMI = familyInstance;
                                    jump = true;
                                }
                            }
                            // The first fitting with a matching connector wins; later fittings are
                            // not checked.
                            if (jump)
                            {
                                break;
                            }
                        }
                    }

                }

                // If no fitting matched, familyMI is still null here and no connectors are added. The
                // connectors that do not face the riser pipe become the starting points for the
                // counting.
                if (familyMI != null)
                foreach (Connector connector in familyMI.MEPModel.ConnectorManager.Connectors)
                {
                    if (!connector.Origin.IsEqual(threeXYZ.UniteZ(connector.Origin.Z), 0.001))
                    {
                        connectors.Add(connector);
                    }
                }
            }
            #endregion


            #region 四通

            //四通拐点之后的管段连接的设备件件数
            else
            {
                // Without a usable recorded pipe, a deeper band reaching 800 mm below the level is
                // searched for a horizontal sewage pipe.
                List<Element> allElement = GetRoomPipes(room, Doc, plan, 800.MmToFoot(), 0, out StringBuilder builder, out builder);
                foreach (Element element in allElement)
                {
                    bool jump1 = false;
                    // The pipe must be horizontal and its system type's display value must contain
                    // 污水.
                    if (element is Pipe && ((Pipe) element).IsHorizontal_Kz() && ((Pipe) element).GetParameter("系统类型").AsValueString().Contains("污水"))
                    {
                        Pipe pipeCurrent = element as Pipe;
                        List<Connector> pipeCurrentConnectors = pipeCurrent.ConnectorManager.Connectors.Cast<Connector>().ToList();
                        foreach (Connector connector in pipeCurrentConnectors)
                        {
                            // A pipe with an end outside the room crosses the boundary; its first
                            // end inside the room becomes the single starting connector, and both
                            // loops stop after it.
                            if (!room.IsPointInRoomZ(connector.Origin))
                            {
                                foreach (Connector connector1 in pipeCurrentConnectors)
                                {
                                    if (room.IsPointInRoomZ(connector1.Origin))
                                    {
                                        connectors.Add(connector1);
                                        jump1 = true;
                                        break;
                                    }
                                }
                            }
                            if (jump1)
                            {
                                break;
                            }
                        }
                    }

                    if (jump1)
                    {
                        break;
                    }
                }
            }
            #endregion
            #endregion
            // Each starting connector is handled on its own, so a pipe reached from two connectors
            // is written twice and the later value stays.
            foreach (Connector connector in connectors)
            {
                Dictionary<Pipe, int> pipeDiameter = new Dictionary<Pipe, int>();
                // The result is a flat list of nodes reached from the connector; each node's
                // SubParentPipes names its direct children, which are looked up again in this list
                // by element id to find their own children.
                List<ParentPipe> parentPipes = CommonUtil.MainGetConnectorPipe(connector, new List<ParentPipe>());
                for (int i = 0; i < parentPipes.Count; i++)
                {
                    if (parentPipes[i].ParentType == ParentType.Pipe)
                    {
                        List<Element> pathElement = new List<Element>();
                        List<ParentPipe> current = new List<ParentPipe>();
                        int number = 0;
                        if (parentPipes[i].SubParentPipes != null && parentPipes[i].SubParentPipes.Count != 0)
                        {
                            foreach (ParentPipe parent in parentPipes[i].SubParentPipes)
                            {
                                current.Add(parent);
                            }
                        }

                        // Breadth-first walk: each round gathers the children of the current
                        // layer, so pathElement ends up holding every element below
                        // parentPipes[i], but not that pipe itself.
                        while (current != null && current.Count != 0)
                        {
                            List<ParentPipe> next = new List<ParentPipe>();
                            foreach (ParentPipe parent in current)
                            {
                                pathElement.Add(parent.Element);

                                foreach (ParentPipe parentPipe in parentPipes)
                                {
                                    if (parentPipe.Element.Id == parent.Element.Id)
                                    {
                                        if (parentPipe.SubParentPipes != null && parentPipe.SubParentPipes.Count != 0)
                                        {
                                            next.AddRange(parentPipe.SubParentPipes);
                                        }
                                    }
                                }
                            }

                            if (next != null && next.Count != 0)
                            {
                                current = next;
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (pathElement != null && pathElement.Count != 0)
                        {
                            foreach (Element element1 in pathElement)
                            {
                                // Fixture weights: family names containing 便器 count 3, names
                                // containing 地漏, 面器 or 拖布池 count 1, and any other family counts 0.
                                if (element1 is FamilyInstance)
                                {
                                    string name = ((element1 as FamilyInstance).Symbol).FamilyName;
                                    if (name.Contains("便器"))
                                    {
                                        number = number + 3;
                                    }
                                    else if (name.Contains("地漏") || name.Contains("面器") || name.Contains("拖布池"))
                                    {
                                        number++;
                                    }
                                }
                            }
                        }
                        // Only horizontal pipes with at least one counted fixture below them are
                        // resized; vertical pipes and branches with no counted fixtures keep their
                        // diameter.
                        if ((parentPipes[i].Element as Pipe).IsHorizontal_Kz() && number!=0)
                        {
                            pipeDiameter.Add(parentPipes[i].Element as Pipe, number);
                        }
                    }
                }


                foreach (KeyValuePair<Pipe, int> keyValuePair in pipeDiameter)
                {
                    Pipe pipe = keyValuePair.Key;
                    int number = keyValuePair.Value;
                    // Each pipe gets its own transaction, which the group opened in DoWork folds
                    // into one.
                    using (Transaction t = new Transaction(Doc, "修改管径"))
                    {
                        t.Start();
                        // Three or more units give 100 mm: one 便器 alone is 3 and gets 100 mm,
                        // while a 地漏 plus a 面器 make 2 and get 75 mm.
                        if (number >= 3)
                        {
                            keyValuePair.Key.GetParameter("直径").Set(100.MmToFoot());
                        }
                        else
                        {
                            keyValuePair.Key.GetParameter("直径").Set(75.MmToFoot());
                        }
                        t.Commit();
                    }
                }
            }
        }
    }
}
