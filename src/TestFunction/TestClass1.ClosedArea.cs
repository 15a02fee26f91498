/*
 * Holds static helpers and command methods that tidy plan curves and trace piping in a Revit
 * model. ClosedArea2 and ClosedArea find line ends that meet no other line and close the gaps by
 * bridging nearby ends or by extending two perpendicular lines to where they cross, then return
 * the added lines together with the inputs. ExactValue rounds endpoints to two decimals.
 * MainGetConnectorPipe walks connector links recursively and gathers pipes, fittings and equipment
 * as ParentPipe entries, and GetStruct walks ParentPipe objects through their NotParentPipes and
 * SubParentPipes lists, writing supply parameters in one transaction per level. The instance
 * methods use the Doc and UIDoc members of the base command, and AreaLine asks the user to pick
 * elements.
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
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.MonomerCommon;
using ObnoRex.RevitCommon.CommonHelper;
using ObnoRex.RevitCommon.View;
using System.Windows;
using System.Collections;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using System.Windows.Forms;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.RedundantDiction;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class TestClass1 : YjBaseCommand
    {
        /// <summary>
        /// Closes gaps between free line ends that lie within 500 mm of each other. It returns the
        /// bridging pieces followed by every input curve, after passing that combined list to
        /// SplitRectangle.HandleCurves.
        /// </summary>
        public static List<Curve> ClosedArea2(List<Curve> curves)
        {
            List<Curve> buildingLines = new List<Curve>();  //空间内所有线
            // The curves are copied into a new list, so the caller's list object is not resized,
            // though both lists refer to the same curve instances.
            buildingLines.AddRange(curves);
            //这里的是将要生成的线
            ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.SetCurvesZ(buildingLines, 0);
            // The copy goes to WaterLine.SetCurvesZ with 0 and then to HandleCurves before any
            // endpoint is read, so the matching below works on whatever those calls leave in the
            // list.
            ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(buildingLines);
            List<Curve> midLines = new List<Curve>();//已经生成的线
            // Maps each free endpoint to the line returned by GetLine for the curve that owns it.
            // An endpoint shared by two curves is added once and removed once, so only ends with
            // an odd number of matches remain.
            Dictionary<XYZ, Line> centerCurverDictionaryLeft = new Dictionary<XYZ, Line>();
            foreach (Curve item in buildingLines)
            {
                XYZ leftpoint = item.GetEndPoint(0);
                XYZ rightpoint = item.GetEndPoint(1);
                bool leftsucce = false;
                // Matching uses IsEqual with a 0.001 tolerance instead of dictionary lookup. The
                // entry is removed inside the enumeration, and the break right after it stops the
                // enumerator from being advanced over a changed dictionary.
                foreach (var itemcuver in centerCurverDictionaryLeft.Keys)
                {
                    if (itemcuver.IsEqual(leftpoint, 0.001))
                    {
                        centerCurverDictionaryLeft.Remove(itemcuver);
                        leftsucce = true;
                        break;
                    }
                }
                if (!leftsucce)
                {
                    // For example, if curve A runs from P to Q and curve B from Q to R, then Q is
                    // added by A and removed by B, which leaves only P and R.
                    centerCurverDictionaryLeft.Add(leftpoint, item.GetLine());
                }
                bool rightsucce = false;
                foreach (var itemcuver in centerCurverDictionaryLeft.Keys)
                {
                    if (itemcuver.IsEqual(rightpoint, 0.001))
                    {
                        centerCurverDictionaryLeft.Remove(itemcuver);
                        rightsucce = true;
                        break;
                    }
                }
                if (!rightsucce)
                {
                    centerCurverDictionaryLeft.Add(rightpoint, item.GetLine());
                }
            }
            // Collects the ends that have already been joined. Each outer pass first removes these
            // from the dictionary before searching again.
            List<XYZ> key = new List<XYZ>();
            while (true)
            {
                if (key != null && key.Count > 0)
                {
                    //移除已经搜索过的点
                    bool removed = false;
                    // Only one entry is removed per pass, followed by a restart through continue,
                    // because removing while the foreach is still running would make the next step
                    // of the enumeration fail.
                    foreach (var item in centerCurverDictionaryLeft)
                    {
                        bool removeThis = false;
                        foreach (var item2 in key)
                        {
                            if (item2.IsEqual(item.Key, 0.001))
                            {
                                removeThis = true;
                            }
                        }
                        if (removeThis)
                        {
                            centerCurverDictionaryLeft.Remove(item.Key);
                            removed = true;
                            break;
                        }
                    }
                    if (removed)
                    {
                        continue;
                    }
                }
                bool searchAgain = false;
                // Takes each remaining free end in turn and looks for the closest other free end,
                // but only considers ends within 500 mm.
                foreach (var item in centerCurverDictionaryLeft)
                {
                    Line tempItemValue = item.Value;
                    XYZ tempItemKey = item.Key;
                    Line line33 = null;
                    XYZ key_save = null;
                    double length = double.MaxValue;
                    foreach (var item2 in centerCurverDictionaryLeft)
                    {
                        if (tempItemKey.IsEqual(item2.Key, 0.001))
                        {
                            continue;
                        }
                        // The 500 value goes through JtUnitConversion.MmToFoot, so the comparison
                        // is in the model's internal length unit. Ends farther apart than that are
                        // never joined here.
                        if (tempItemKey.DistanceTo(item2.Key) > JtUnitConversion.MmToFoot(500))
                        {
                            continue;
                        }
                        else
                        {
                            // Only a strictly shorter distance replaces the saved candidate. If
                            // two ends are the same distance away, the one enumerated first is
                            // kept.
                            if (tempItemKey.DistanceTo(item2.Key) < length)
                            {
                                length = tempItemKey.DistanceTo(item2.Key);
                                line33 = item2.Value;//找到相近的点,并保存最近的两条线和两条线上的点
                                key_save = item2.Key;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    if (line33 != null && key_save != null)//生成小线
                    {
                        // When the two owning lines are parallel, a single straight piece is drawn
                        // from one end to the other. Both ends are marked as joined, and the scan
                        // restarts because the dictionary is about to change.
                        if (line33.IsParallel(tempItemValue))
                        {
                            Line line = Line.CreateBound(tempItemKey, key_save);
                            midLines.Add(line);
                            key.Add(tempItemKey);
                            key.Add(key_save);
                            searchAgain = true;
                            break;
                        }
                        else
                        {
                            // When the lines are perpendicular, each line is carried to their
                            // crossing point. If GetInterPoint returns null, no pieces are added,
                            // and this pair stays available for later passes.
                            if (line33.IsVertical(tempItemValue))
                            {
                                XYZ xYZ = tempItemValue.GetInterPoint(line33, true);
                                if (xYZ != null)
                                {
                                    // A piece is only added if it is longer than its tolerance,
                                    // 0.001 on this side and 0.01 on the other. This means an end
                                    // that already sits on the crossing point gets no zero-length
                                    // line.
                                    if (xYZ.DistanceTo(tempItemKey) > 0.001)
                                    {
                                        midLines.Add(Line.CreateBound(xYZ, tempItemKey));
                                    }
                                    if (xYZ.DistanceTo(key_save) > 0.01)
                                    {
                                        midLines.Add(Line.CreateBound(xYZ, key_save));

                                    }
                                    key.Add(tempItemKey);
                                    key.Add(key_save);
                                    searchAgain = true;
                                    break;
                                }

                            }
                        }
                    }
                    else
                    {
                        // Pairs whose lines are neither parallel nor perpendicular are skipped,
                        // and they remain in the dictionary.
                        continue;
                    }

                }
                if (searchAgain)
                {
                    continue;
                }
                // Reached only after a full pass that joined nothing. Every successful join marks
                // two ends that are then removed, so the dictionary shrinks and the loop ends.
                break;
            }
            // The bridging pieces come first in the result and the processed input curves follow,
            // and the whole list goes through HandleCurves once more.
            foreach (Curve item in buildingLines)
            {
                midLines.Add(item);
            }
            ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(midLines);
            return midLines;
        }

        /// <summary>
        /// Closes gaps by pairing each free endpoint with its nearest other free endpoint, with no
        /// distance limit. Perpendicular owning lines are extended to where they cross, and other
        /// pairs are bridged directly when the bridge is shorter than 5.0 internal units. It
        /// returns the new lines followed by the input curves.
        /// </summary>
        public static List<Curve> ClosedArea(List<Curve> curves)
        {
            List<Curve> newlines = new List<Curve>();//存放切割出来的线
            List<XYZ> itemlyz = new List<XYZ>();
            // Groups endpoints that lie within 0.001 of the first point seen at a location. That
            // first point is the key, and every point that matches it is added to its list.
            Dictionary<XYZ, List<XYZ>> linesDic = new Dictionary<XYZ, List<XYZ>>();
            foreach (Curve item in curves)
            {
                XYZ xyz1 = item.GetEndPoint(0);
                XYZ xyz2 = item.GetEndPoint(1);
                bool add2 = true;
                // The first key within tolerance receives the point, and the break stops it from
                // being counted in a second group as well.
                foreach (var item1 in linesDic)
                {
                    if (item1.Key.DistanceTo(xyz1) < 0.001)
                    {
                        item1.Value.Add(xyz1);
                        add2 = false;
                        break;
                    }
                }
                if (add2)
                {
                    List<XYZ> lyzItem = new List<XYZ>();
                    lyzItem.Add(xyz1);
                    linesDic.Add(xyz1, lyzItem);
                }
                bool add4 = true;
                foreach (var item1 in linesDic)
                {
                    if (item1.Key.DistanceTo(xyz2) < 0.001)
                    {
                        item1.Value.Add(xyz2);
                        add4 = false;
                        break;
                    }
                }
                if (add4)
                {
                    List<XYZ> lyzItem = new List<XYZ>();
                    lyzItem.Add(xyz2);
                    linesDic.Add(xyz2, lyzItem);
                }
            }
            foreach (var lyzKey in linesDic)
            {
                // A group with exactly one point is an end touched by only one curve, which makes
                // it a free end. A closed loop of curves gives no free ends, and then nothing is
                // added.
                if (lyzKey.Value.Count == 1)
                {
                    itemlyz.Add(lyzKey.Key);
                }
            }
            List<XYZ> handle1 = new List<XYZ>();//已经相交的点的集合
            foreach (var item in itemlyz)
            {
                // Ends that were joined earlier as the partner of another end are skipped, so a
                // pair is not bridged twice.
                if (handle1.Contains(item))
                {
                    continue;
                }
                // If no other free end exists, backkey keeps its initial value and backlength
                // stays at double.MaxValue.
                XYZ backkey = new XYZ();
                double backlength = double.MaxValue;
                //直接迭代找到点和点的距离最近的小距离
                foreach (var item1 in itemlyz)
                {
                    if (item.DistanceTo(item1) < 0.001)
                    {
                        continue;
                    }
                    else
                    {
                        if (item.DistanceTo(item1) < backlength)
                        {
                            backlength = item.DistanceTo(item1);
                            backkey = item1;

                        }

                    }
                }
                //找到这两个点，找到这个点相交的两条线，然后算出交点，将两条线延长到交点处

                Line itemline1 = null;
                Line itemlline2 = null;
                // Looks for the curves that own the partner end and the current end. A later match
                // overwrites an earlier one until both are found, and the loop stops once both are
                // set.
                foreach (var item1 in curves)
                {
                    XYZ endpoint_line1_0 = item1.GetLine().GetEndPoint(0);//线的起始点
                    XYZ endpoint_line1_1 = item1.GetLine().GetEndPoint(1);//线的结束点
                    if (endpoint_line1_0.IsEqual(backkey, 0.001) || endpoint_line1_1.IsEqual(backkey, 0.001))
                    {
                        itemline1 = item1.GetLine();
                    }
                    if (endpoint_line1_0.IsEqual(item, 0.001) || endpoint_line1_1.IsEqual(item, 0.001))
                    {
                        itemlline2 = item1.GetLine();
                    }
                    if (itemline1 != null && itemlline2 != null)
                    {
                        break;
                    }
                }
                // The perpendicular test sends parallel or oblique pairs to the direct-bridge
                // branch below.
                if (itemline1 != null && itemlline2 != null && (itemline1.GetInterPoint(itemlline2, false) != null || itemline1.GetInterPoint(itemlline2, false) == null) && itemline1.IsVertical(itemlline2))//一定有交点存在
                {  //加上这个垂直判断不然可能出现 平行或者不垂直的情况
                    XYZ InterPointTrue = itemline1.GetInterPoint(itemlline2, true);
                    // If the lines do not cross, or the crossing lies on either of the bounded
                    // lines, extending them is not used and the ends are bridged directly instead.
                    if (InterPointTrue == null || (InterPointTrue != null && (InterPointTrue.IsInLine(itemline1, false) || InterPointTrue.IsInLine(itemlline2, false))))
                    {
                        Line result = Line.CreateBound(item, backkey);
                        // Bridges of 5.0 internal units or longer are dropped, and their ends are
                        // not marked as handled, so they can still pair up when the other end is
                        // visited.
                        if (result.Length < 5.0)
                        {
                            handle1.Add(backkey);
                            handle1.Add(item);
                            newlines.Add(result);
                        }
                    }
                    else
                    {

                        // Otherwise both lines are carried to the crossing point, skipping any
                        // piece of 0.01 or less. Both ends are marked as handled even if one of
                        // the pieces was skipped.
                        if (InterPointTrue.DistanceTo(item) > 0.01)
                        {
                            Line result = Line.CreateBound(InterPointTrue, item);
                            newlines.Add(result);
                        }
                        if (InterPointTrue.DistanceTo(backkey) > 0.01)
                        {
                            Line result = Line.CreateBound(InterPointTrue, backkey);
                            newlines.Add(result);
                        }
                        handle1.Add(backkey);
                        handle1.Add(item);
                    }
                }
                else//直接进行连接
                {
                    // Used when an owning line is missing or the pair is not perpendicular. The
                    // same 5.0 length limit applies.
                    Line result = Line.CreateBound(item, backkey);
                    if (result.Length < 5.0)
                    {
                        handle1.Add(backkey);
                        handle1.Add(item);
                        newlines.Add(result);
                    }
                }


            }
            // The original curves are appended after the new lines. They are neither trimmed nor
            // extended in this method.
            newlines.AddRange(curves);

            return newlines;
        }

        /// <summary>
        /// 传过来的值保留两位小数
        /// </summary>
        public static List<Curve> ExactValue(List<Curve> curves)
        {
            // Builds a new list from the rounded endpoints of each input curve, so every result is
            // a straight Line between those points, even when the input was another kind of curve.
            List<Curve> newlines = new List<Curve>();
            foreach (var Item in curves)
            {
                XYZ items_end1 = Item.GetEndPoint(0);
                XYZ items_end2 = Item.GetEndPoint(1);
                XYZ items_end1_temp0 = new XYZ(Math.Round(items_end1.X, 2), Math.Round(items_end1.Y, 2), Math.Round(items_end1.Z, 2));
                XYZ items_end2_temp1 = new XYZ(Math.Round(items_end2.X, 2), Math.Round(items_end2.Y, 2), Math.Round(items_end2.Z, 2));
                // Curves that collapse after rounding are dropped. For example, X values of 1.004
                // and 1.001 both round to 1.00, and with equal Y and Z the length becomes 0, so
                // the curve is left out.
                if (items_end1_temp0.DistanceTo(items_end2_temp1) > 0.001)
                {
                    Curve line = Line.CreateBound(items_end1_temp0, items_end2_temp1);
                    newlines.Add(line);
                }
            }
            return newlines;
        }

        /// <summary>
        /// Writes load, flow and pressure onto each parent of this node (NotParentPipes) from that
        /// parent's own SubParentPipes, then recurses into each parent, so the walk runs from the
        /// fixture up to the main. Each level runs in its own transaction,
        /// committed before the recursion starts, so no transaction is ever nested.
        /// </summary>
        public void GetStruct(Document Doc, ParentPipe equipment)
        {
            // The parents of this node are updated from their own SubParentPipes, not from this
            // node, so this node's values only reach a parent if this node appears in that
            // parent's SubParentPipes.
            List<ParentPipe> notParentPipes = equipment.NotParentPipes;
            // The transaction is started and committed even when there are no parents. In that
            // case it makes no changes and the recursion below does nothing.
            using (Transaction t = new Transaction(Doc, "赋值"))
            {
                t.Start();
                if (notParentPipes != null && notParentPipes.Count > 0)
                {
                    for (int i = 0; i < notParentPipes.Count; i++)
                    {
                        // Only parents whose element is a Pipe are written, and a parent with no
                        // sub-branches keeps its current values.
                        if (notParentPipes[i].Element is Pipe)
                        {
                            List<ParentPipe> subParentPipes = notParentPipes[i].SubParentPipes;
                            Pipe pipe = notParentPipes[i].Element as Pipe;
                            if (subParentPipes != null && subParentPipes.Count > 0)
                            {
                                if (subParentPipes.Count == 1)
                                {
                                    foreach (var item in subParentPipes)
                                    {
                                        // With one branch, if that branch element has no 总给水当量
                                        // parameter, its 给水当量 is copied instead. This lets a
                                        // fixture at the start of the path feed the first pipe.
                                        if (item.Element.GetParameter("总给水当量") == null)
                                        {
                                            notParentPipes[i].Element.GetParameter("总给水当量").Set(item.Element.GetParameter("给水当量").AsDouble());
                                        }
                                        else
                                        {
                                            notParentPipes[i].Element.GetParameter("总给水当量").Set(item.Element.GetParameter("总给水当量").AsDouble());
                                        }
                                        // Flow and pressure are copied directly from the single
                                        // branch. GetParameter is called without a null check
                                        // here, so the branch element must carry both parameters.
                                        notParentPipes[i].Element.GetParameter("额定流量").Set(item.Element.GetParameter("额定流量").AsDouble());
                                        notParentPipes[i].Element.GetParameter("工作压力").Set(item.Element.GetParameter("工作压力").AsDouble());
                                    }
                                }
                                else
                                {
                                    // With several sub-branches, all three values are plain sums
                                    // over the branches, and working pressure is summed as well.
                                    // A fixture element that has no 总给水当量 adds its own 给水当量
                                    // instead, as in the single-branch case.
                                    double totalDotation = 0;
                                    double totalQ = 0;
                                    double totalP = 0;
                                    foreach (var item in subParentPipes)
                                    {
                                        totalDotation += (item.Element.GetParameter("总给水当量") ?? item.Element.GetParameter("给水当量")).AsDouble();
                                        totalQ += item.Element.GetParameter("额定流量").AsDouble();
                                        totalP += item.Element.GetParameter("工作压力").AsDouble();
                                    }
                                    pipe.GetParameter("总给水当量").Set(totalDotation);
                                    pipe.GetParameter("额定流量").Set(totalQ);
                                    pipe.GetParameter("工作压力").Set(totalP);
                                }
                            }
                        }
                    }
                }
                // The commit comes before the recursive calls, so each deeper level opens its own
                // transaction on the same document once this one is closed.
                t.Commit();
            }

            // Each parent is written after the child on this path, from the values its children
            // hold now.
            if (notParentPipes != null && notParentPipes.Count > 0)
            {
                foreach (var item in notParentPipes)
                {
                    GetStruct(Doc, item);
                }
            }
        }

        /// <summary>
        /// 返回某个房间的边界元素及其边线
        /// </summary>
        public static Dictionary<Element, Curve> GetBoundsIsWallAndCurve2(Room room, Document Doc)
        {
            Dictionary<Element, Curve> wallCurvePairs = new Dictionary<Element, Curve>();
            // A null room returns an empty dictionary.
            if (room != null)
            {
                SpatialElementBoundaryOptions opt = new SpatialElementBoundaryOptions();
                IList<IList<BoundarySegment>> boundSegs = room.GetBoundarySegments(opt);
                foreach (IList<BoundarySegment> seg in boundSegs)
                {
                    foreach (BoundarySegment bounds in seg)
                    {
                        // A segment with id -1 has no bounding element, which is the value of
                        // ElementId.InvalidElementId, so it is skipped.
                        if (bounds.ElementId.IntegerValue == -1) continue;
                        Element element = Doc.GetElement(bounds.ElementId);
                        Curve curve = bounds.GetCurve();
                        // Each element keeps only the curve of its first boundary segment. A wall
                        // that bounds the room in several pieces contributes just the first of
                        // them.
                        if (wallCurvePairs.ContainsKey(element))
                        {
                            continue;
                        }
                        wallCurvePairs.Add(element, curve); ;
                    }
                }
            }

            return wallCurvePairs;
        }

        /// <summary>
        /// 获取与卫浴设备链接的管道
        /// </summary>
        /// <param name="pipeList">起始父管段</param>
        public static List<ParentPipe> MainGetConnectorPipe(Connector connector, List<ParentPipe> parentPipes, List<Pipe> pipeList)
        {
            // Connector的父管道
            Element con_parent = connector.Owner;
            // A walk that reaches a pipe listed in pipeList records that pipe as Equipment and
            // stops this branch there. If pipeList is null, no such stop exists.
            if (con_parent is Pipe)
            {
                bool boolisNotPar = true;
                Pipe con_pipe = con_parent as Pipe;
                if (pipeList != null)
                {
                    foreach (var item in pipeList)
                    {
                        if (item.Id == con_pipe.Id)
                        {
                            // parentPipes is added to here and further down without a null check,
                            // so callers pass an existing list. The same list is filled in place
                            // and also returned.
                            parentPipes.Add(new ParentPipe(ParentType.Equipment, con_parent, null, null, null));
                            boolisNotPar = false;
                        }
                    }
                }
                if (boolisNotPar == false)
                {
                    return parentPipes;
                }

            }

            List<ParentPipe> con_parentPipes = new List<ParentPipe>(); // Connector父管道连接的所有Connector
            //保存已经被收集的父管段的ID
            List<ElementId> saveParentElementID = new List<ElementId>();
            // The ids of everything already gathered are used to skip neighbours. This is how the
            // recursion avoids walking back over elements it has already visited.
            if (parentPipes != null && parentPipes.Count > 0)
            {
                foreach (var item in parentPipes)
                {
                    if (item.Element != null)
                    {
                        saveParentElementID.Add(item.Element.Id);
                    }
                }
            }
            // AllRefs returns the connectors joined to this one, so the loop below looks at the
            // elements directly attached at this connector.
            List<Connector> connectors = connector.AllRefs.Cast<Connector>().ToList(); // valueConnector父级连接的所有Connector
            List<ConnectorSet> connectorSets = new List<ConnectorSet>();
            // 遍历所有Connector判断是不是管道或者是管件，如果是的话则保存到父管段列表
            foreach (Connector item in connectors)
            {
                ConnectorSet connectorSet = null;
                // Piping system owners, the owner of this connector itself and elements already
                // gathered are all ignored.
                if (item.Owner is PipingSystem || item.Owner.Id == con_parent.Id ||
                    saveParentElementID.Contains(item.Owner.Id))
                    continue;
                if (item.Owner is FamilyInstance)
                {
                    //是管件
                    if (item.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting || item.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory)
                    {
                        // For a fitting or accessory, its whole connector set is kept so the walk
                        // can continue through its other ports.
                        connectorSet = (item.Owner as FamilyInstance).MEPModel.ConnectorManager.Connectors;
                        //这里需要存储这个管件中还连接有的管道，下次迭代的时候直接迭代，不然会出现递归中第n+1次的递归可能
                        //和第n次的递归的管件是同一个，迭代迭代出问题。
                        con_parentPipes.Add(new ParentPipe(ParentType.PipeFitting, item.Owner, null, null, null));
                    }
                    else
                    {
                        connectorSet = null;
                        // Any other family instance, such as a fixture, is recorded both as a
                        // neighbour and directly in parentPipes, and the walk does not continue
                        // through it.
                        con_parentPipes.Add(new ParentPipe(ParentType.Equipment, item.Owner, null, null, null));
                        parentPipes.Add(new ParentPipe(ParentType.Equipment, item.Owner, null, null, null));
                    }
                }
                //是管道
                else if (item.Owner is Pipe)
                {
                    // For a pipe, its connector set is kept so the walk continues at both of its
                    // ends.
                    connectorSet = (item.Owner as Pipe).ConnectorManager.Connectors;
                    //这里需要存储这个管件中还连接有的管道，下次迭代的时候直接迭代，不然会出现递归中第n+1次的递归可能
                    //和第n次的递归的管件是同一个，迭代迭代出问题。
                    con_parentPipes.Add(new ParentPipe(ParentType.Pipe, item.Owner, null, null, null));
                }
                else
                {
                    connectorSet = null;
                }

                if (connectorSet != null)
                {
                    connectorSets.Add(connectorSet);
                }
            }



            //接下来将父管段添加进当前的管段
            //一直迭代接下来的父管道，直到为空
            if (con_parent != null)
            {
                // The owner is added once, with the neighbours found here as its SubParentPipes.
                // If it was already gathered, the new neighbours are appended to the existing
                // entry's list instead.
                if (!saveParentElementID.Contains(con_parent.Id))
                {
                    if (con_parent is Pipe)
                    {
                        parentPipes.Add(new ParentPipe(ParentType.Pipe, con_parent, con_parentPipes, null, null));
                    }
                    else if (con_parent is FamilyInstance && (con_parent.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting || con_parent.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory))
                    {
                        parentPipes.Add(new ParentPipe(ParentType.PipeFitting, con_parent, con_parentPipes, null, null));
                    }
                    // The instance the walk starts from (fixture, pump adapter, tank, valve ...) heads the list with its neighbours.
                    else if (con_parent is FamilyInstance)
                    {
                        parentPipes.Add(new ParentPipe(ParentType.Equipment, con_parent, con_parentPipes, null, null));
                    }
                }
                else
                {
                    // An entry whose SubParentPipes is null, such as one created by the Equipment
                    // branches above, would be touched here only when new neighbours exist.
                    foreach (var item in parentPipes)
                    {
                        if (item.Element.Id == con_parent.Id)
                        {
                            if (con_parentPipes == null || con_parentPipes.Count == 0)
                            {

                            }
                            else
                            {
                                item.SubParentPipes.AddRange(con_parentPipes);
                            }
                        }
                    }
                }
            }

            // Each connected port of every kept set starts a new call, with that port's owner as
            // the next element. Ports that are not connected are passed over.
            if (connectorSets != null && connectorSets.Count > 0)
            {
                foreach (var connectorSet in connectorSets)
                {
                    foreach (Connector connecong in connectorSet)
                    {
                        if (connecong.IsConnected)
                        {
                            Element ReallyConnect = connecong.Owner;

                            if (ReallyConnect is Pipe)
                            {
                                // The trace follows pipes of every system (supply, drainage, rain,
                                // fire): CommonUtil hands all its callers' walks on to here.
                                MainGetConnectorPipe(connecong, parentPipes, pipeList);
                            }
                            else
                            {
                                // When a plumbing fixture is reached through a non-pipe owner, the
                                // rest of that connector set is not scanned.
                                if (connecong.Owner is FamilyInstance && connecong.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures)
                                {
                                    break;
                                }
                                MainGetConnectorPipe(connecong, parentPipes, pipeList);
                            }
                        }
                    }
                }
            }
            // The list returned is the same list that was passed in, now holding every entry
            // gathered along the way.
            return parentPipes;
        }

        /// <summary>
        /// Asks the user to pick one room and then one wall per partition, and records each wall
        /// under a J1 to J4 tag according to its partition name. It returns a new, empty curve
        /// list.
        /// </summary>
        public List<Curve> AreaLine(List<DFTubePartitionInfo> levelHelps, out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<SpecificationInfo> specifications = new List<SpecificationInfo>();
            List<SystemWall> systemWalls = new List<SystemWall>();
            // If the picked element is not a Room, the as-cast further down yields null. Pressing
            // Esc in PickObject throws an OperationCanceledException, and that exception leaves
            // the method.
            Element baseroom = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element, "选择要创建立管得管井"));

            Room room = baseroom as Room;
            foreach (DFTubePartitionInfo levelHelp in levelHelps)
            {
                // A wall is picked for every partition, including partitions whose name matches
                // none of the tests below, and those walls are not recorded. The same as-cast
                // gives null when the pick is not a wall.
                Wall wall = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element, "选择要创建立管得管井")) as Wall;
                // The tests run in order, so a name containing both 市政 and a partition label is
                // tagged J1.
                if (levelHelp.SectionName.Contains("市政"))
                {
                    SystemWall systemWall = new SystemWall("J1", wall);
                    systemWalls.Add(systemWall);
                }
                else if (levelHelp.SectionName.Contains("第2分区"))
                {
                    SystemWall systemWall = new SystemWall("J2", wall);
                    systemWalls.Add(systemWall);
                }
                else if (levelHelp.SectionName.Contains("第3分区"))
                {
                    SystemWall systemWall = new SystemWall("J3", wall);
                    systemWalls.Add(systemWall);
                }
                else if (levelHelp.SectionName.Contains("第4分区"))
                {
                    SystemWall systemWall = new SystemWall("J4", wall);
                    systemWalls.Add(systemWall);
                }
            }
            // The room and every tagged wall are grouped into one SpecificationInfo, which is then
            // added to the local specifications list.
            SpecificationInfo specification = new SpecificationInfo(room, systemWalls);
            specifications.Add(specification);
            System.Collections.Generic.List<Curve> FinalCurves = new List<Curve>();
            // Both message builders are returned empty, because nothing in this method writes to
            // them.
            return FinalCurves;
        }

    }
}
