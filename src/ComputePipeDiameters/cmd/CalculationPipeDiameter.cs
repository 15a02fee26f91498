/*
 * Works out supply-water values for domestic cold-water pipe networks in the open Revit document
 * and passes each pipe's supply equivalent to a diameter-setting helper. It first collects
 * horizontal cold-water pipes that cross apartment entry-door lines. Next it finds vertical pipes
 * starting at −500 mm under water rooms on levels whose 立面 value is negative, and keeps the one
 * connected end of each. For every such end, CommonUtil builds a tree of ParentPipe nodes; the
 * command links children back to their parents through NotParentPipes and seeds the leaf nodes
 * from their parameters. Assignment then sums values upward from each leaf, and a final
 * transaction sets diameters, all inside one transaction group.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.cmd
{
    /// <summary>
    /// Manual mode lets DoWork open its own TransactionGroup and Transactions; every model edit
    /// below happens inside them.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CalculationPipeDiameter: YjBaseCommand
    {
        /// <summary>
        /// Returns Succeeded on every path, including after a caught exception; failures surface
        /// only through the error dialog and the log.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            DebugLog log = new DebugLog("立管管径推算",SoftWareType.REVIT);
            // Collects error text for the final dialog; because it is passed as an out argument to
            // CreateSharInfo, each of those calls replaces the builder with whatever the call
            // returns.
            StringBuilder sb = new StringBuilder();
            StringBuilder sw = new StringBuilder();
            Autodesk.Revit.ApplicationServices.Application app = UIApp.Application;
            // Assimilate runs after the try/catch as well, so transactions committed before an
            // exception stay in the model and are merged into one undo entry named by the group.
            using (TransactionGroup tg = new TransactionGroup(Doc, "管径推算"))
            {
                tg.Start();
                try
                {
                    // Only doors whose integer parameter 户型门 equals 1 count as apartment entry
                    // doors. A door that lacks the parameter is passed over.
                    List<FamilyInstance> windoors = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Where(x => x.GetParameters("户型门").FirstOrDefault() != null && x.GetParameters("户型门").FirstOrDefault().HasValue && x.GetParameters("户型门").FirstOrDefault().AsInteger() == 1).Cast<FamilyInstance>().ToList();
                    // One line per qualifying door, in the order the collector returned the doors.
                    List<Line> listWindoorLines = new List<Line>();
                    List<Pipe> listPipe = new List<Pipe>();
                    foreach (var windoor in windoors)
                    {
                        Line winDoorLine = windoor.GetWinDoorLine();
                        listWindoorLines.Add(winDoorLine);
                    }
                    // Keeps pipes whose 系统类型 display string contains 家用冷水; these are the
                    // candidates tested against the door lines below.
                    List<Pipe> pipes = new FilteredElementCollector(Doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(x => x.GetParameter("系统类型").AsValueString().Contains("家用冷水")).ToList();
                    foreach (var line in listWindoorLines)
                    {
                        foreach (var pipe in pipes)
                        {
                            Line pipeLine = pipe.GetCurve().GetLine();

                            // Each direction component must be within 0.1 of a unit axis, so only
                            // roughly horizontal pipes running along X or Y are tested; vertical
                            // and diagonal pipes are skipped.
                            if (pipeLine.Direction.IsAlmostEqualTo(-XYZ.BasisX, 0.1) || pipeLine.Direction.IsAlmostEqualTo(XYZ.BasisX, 0.1) || pipeLine.Direction.IsAlmostEqualTo(-XYZ.BasisY, 0.1) || pipeLine.Direction.IsAlmostEqualTo(XYZ.BasisY, 0.1))
                            {
                                // A non-null intersection is taken as the pipe crossing the door
                                // line.
                                if (pipeLine.GetIntersectionPoint(line) != null)
                                {
                                    // A pipe that crosses several door lines is added only once,
                                    // matched by element Id; listPipe is later handed to
                                    // MainGetConnectorPipe.
                                    bool isYes = true;
                                    foreach (var plines in listPipe)
                                    {
                                        if (plines.Id == pipe.Id)
                                        {
                                            isYes = false;
                                            break;
                                        }
                                    }
                                    if (isYes)
                                    {
                                        listPipe.Add(pipe);
                                    }
                                }
                            }
                        }
                    }



                    // Holds one connected end connector per vertical pipe found below the water
                    // rooms.
                    List<Connector> conList = new List<Connector>();

                    // Only rooms on levels whose 立面 parameter is negative are considered.
                    List<Room> roomWater = Doc.GetRooms().Where(x => x.Level.GetParameter("立面").AsDouble() < 0).ToList();
                    foreach (var waterRoom in roomWater)
                    {
                        // The match is case-sensitive: a lowercase s in the name does not qualify
                        // the room.
                        if (waterRoom.Name.Contains("水") || waterRoom.Name.Contains("S"))
                        {
                            Room outroom = null;
                            XYZ xYZ = waterRoom.GetPoint();
                            // For each water room, the room directly above it on level F1 is used
                            // to collect the pipes. A water room with no room above it on F1 gives
                            // no pipes and is passed over.
                            List<Room> listRooms = Doc.GetVerticalRooms(xYZ);
                            foreach (Room room in listRooms)
                            {
                                if (room.Level.Name.Equals("F1"))
                                {
                                    outroom = room;
                                    break;
                                }
                            }
                            if (outroom == null)
                            {
                                continue;
                            }
                            // The F1 room's plan view named 给排水建模平面 is the view used to find
                            // elements inside the room boundary.
                            View outplan = outroom.GetViewPlan(Doc, null, "给排水建模平面");
                            List<Element> elements1 = PipeInsideTheRoomBoundaryUtil.PipeInsideTheRoomBoundary(outroom, Doc, outplan);
                            // Keeps only pipes whose piping system type name contains J.
                            List<Element> el = elements1.Where(x => x is Pipe && (Doc.GetElement((x as Pipe).MEPSystem.GetTypeId()) as PipingSystemType).Name.Contains("J")).ToList();
                            foreach (Element li in el)
                            {
                                if (li is Pipe)
                                {
                                    Pipe pipe = li as Pipe;
                                    Line pipeLine = pipe.GetCurve().GetLine();
                                    // Only the start point is checked: its Z in feet, rounded to
                                    // two places, must equal −500 mm converted to feet (about
                                    // −1.6404, so −1.64).
                                    if (Math.Round(pipeLine.GetEndPoint(0).Z, 2) == Math.Round(-500.MmToFoot(), 2) )
                                    {
                                        // Equal X and Y at both ends, to five decimals, means the
                                        // pipe is vertical.
                                        if (Math.Round(pipeLine.GetEndPoint(0).X, 5) == Math.Round(pipeLine.GetEndPoint(1).X, 5) && Math.Round(pipeLine.GetEndPoint(0).Y, 5) == Math.Round(pipeLine.GetEndPoint(1).Y, 5))
                                        {
                                        List<Connector> connectors = pipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                                        // Exactly one end must be connected; the connected one is
                                        // kept. A pipe with both ends connected, or neither, is
                                        // skipped.
                                        if (connectors.First().IsConnected && !connectors.Last().IsConnected)
                                        {
                                            // A pipe connector's Owner is the pipe itself, so this
                                            // check keeps each vertical pipe in conList at most
                                            // once.
                                            bool yes = true;
                                            foreach (var con in conList)
                                            {
                                                if (con.Owner.Id == connectors.First().Owner.Id)
                                                {
                                                    yes = false;
                                                    break;
                                                }

                                            }
                                            if (yes)
                                            {
                                                conList.Add(connectors.First());
                                            }
                                        }
                                        else if (!connectors.First().IsConnected && connectors.Last().IsConnected)
                                        {
                                            bool yes = true;
                                            foreach (var con in conList)
                                            {
                                                if (con.Owner.Id == connectors.Last().Owner.Id)
                                                {
                                                    yes = false;
                                                    break;
                                                }

                                            }
                                            if (yes)
                                            {
                                                conList.Add(connectors.Last());
                                            }
                                        }
                                    }
                                        
                                    }

                                }

                            }
                        }

                    }
                    // Each connected vertical pipe gets its own ParentPipe tree and its own pass
                    // through the steps below.
                    foreach (var con in conList)
                    {

                        List<ParentPipe> parentList = new List<ParentPipe>();
                        if (con.IsConnected)
                        {
                            // Returns the ParentPipe nodes reached from this connector; the code
                            // below treats each node's SubParentPipes as its children.
                            parentList = CommonUtil.MainGetConnectorPipe(con, parentList,listPipe);

                            // The first Pipe-type node is used only to test whether the four
                            // shared parameters already exist.
                            ParentPipe parent = null;
                            foreach (ParentPipe item in parentList)
                            {
                                if (item.ParentType == ParentType.Pipe)
                                {
                                    parent = item;
                                    break;
                                }
                            }
                            BuiltInCategory[] builtInCategories = new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves };

                            Pipe pipe = Doc.GetElement(parent.Element.Id) as Pipe;

                            // Missing parameters are created as Number shared parameters bound to
                            // the pipe category, so the later reads and writes of these names can
                            // find them.
                            if (pipe.GetParameter("额定流量") == null)
                            {

                                JtParameter.CreateSharInfo(app, Doc, "额定流量", builtInCategories, ParameterType.Number, BuiltInParameterGroup.INVALID, SoftWareType.REVIT, out sb, true);
                            }

                            if (pipe.GetParameter("工作压力") == null)
                            {

                                JtParameter.CreateSharInfo(app, Doc, "工作压力", builtInCategories, ParameterType.Number, BuiltInParameterGroup.INVALID, SoftWareType.REVIT, out sb, true);
                            }
                            if (pipe.GetParameter("给水当量") == null)
                            {

                                JtParameter.CreateSharInfo(app, Doc, "给水当量", builtInCategories, ParameterType.Number, BuiltInParameterGroup.INVALID, SoftWareType.REVIT, out sb, true);
                            }
                            if (pipe.GetParameter("新管径") == null)
                            {

                                JtParameter.CreateSharInfo(app, Doc, "新管径", builtInCategories, ParameterType.Number, BuiltInParameterGroup.INVALID, SoftWareType.REVIT, out sb, true);
                            }

                            // Builds back-links. If node A lists B and C as SubParentPipes, every
                            // entry for B and C gets NotParentPipes = [A]. The list is replaced
                            // rather than appended, so a node found under two parents keeps only
                            // the later one in parentList order.
                            for (int i = 0; i < parentList.Count; i++)
                            {

                                List<ParentPipe> parentPipe = parentList[i].SubParentPipes;

                                if (parentPipe != null)
                                {
                                    if (parentPipe.Count > 0)
                                    {
                                        for (int j = 0; j < parentPipe.Count; j++)
                                        {
                                            for (int k = 0; k < parentList.Count; k++)
                                            {
                                                if (parentPipe[j].Element.Id == parentList[k].Element.Id)
                                                {
                                                    parentList[k].NotParentPipes = new List<ParentPipe>();
                                                    parentList[k].NotParentPipes.Add(parentList[i]);
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            // Leaves are the nodes whose SubParentPipes is null, deduplicated by
                            // element Id; a node with an empty but non-null list is not counted as
                            // a leaf.
                            List<ParentPipe> parents = new List<ParentPipe>();
                            foreach (ParentPipe item in parentList)
                            {
                                if (item.SubParentPipes == null)
                                {
                                    bool yes1 = true;
                                    foreach (var par in parents)
                                    {
                                        if (par.Element.Id == item.Element.Id)
                                        {
                                            yes1 = false;
                                            break;
                                        }
                                    }
                                    if (yes1)
                                    {
                                        parents.Add(item);
                                    }
                                }
                            }
                            if (parentList != null)
                            {
                                if (parentList.Count > 0)
                                {
                                    // Seeds every node's Structures. Leaves take their values from
                                    // their own parameters; other nodes start from zeros.
                                    foreach (ParentPipe node in parentList)
                                    {
                                        //压力
                                        double pressure = 0;
                                        //当量
                                        double equivalent = 0;
                                        //额定流量
                                        double flow = 0;
                                        double drainageEquivalent = 0;
                                        double drainageFlow = 0;

                                        Element element = node.Element;
                                        #region 获取参数
                                        bool yes = false;
                                        foreach (var p in parents)
                                        {
                                            if (p.Element.Id == element.Id)
                                            {
                                                yes = true;
                                                break;
                                            }
                                        }
                                        if (yes)
                                        {
                                            // The pressure and the supply equivalent are each read
                                            // where the element carries them.
                                            if (element.GetParameter("工作压力") != null)
                                            {
                                                pressure = element.GetParameters("工作压力").FirstOrDefault().AsDouble();
                                            }
                                            if (element.GetParameter("给水当量") != null)
                                            {
                                                equivalent = element.GetParameters("给水当量").FirstOrDefault().AsDouble();
                                            }

                                            if (element.GetParameter("额定流量") != null)
                                            {
                                                flow = element.GetParameters("额定流量").FirstOrDefault().AsDouble();
                                            }
                                            if (element.GetParameter("排水当量") != null)
                                            {
                                                drainageEquivalent = element.GetParameters("排水当量").FirstOrDefault().AsDouble();
                                            }
                                            if (element.GetParameter("排水流量") != null)
                                            {
                                                drainageFlow = element.GetParameters("排水流量").FirstOrDefault().AsDouble();
                                            }
                                           
                                            #endregion
                                        }
                                        // A node's own Structures is set here only while still
                                        // null, so a node already given values by an earlier
                                        // neighbour in the list keeps them.
                                        if (node.Structures == null)
                                        {
                                            node.Structures = new List<Structure>();
                                            node.Structures.Add(new Structure(true, pressure, equivalent, flow, drainageEquivalent, drainageFlow, 1, 0));
                                        }
                                        // Pushes this node's own readings (zero for a non-leaf),
                                        // not its current Structures, onto its parent and
                                        // children, replacing their lists. The values a node ends
                                        // up with therefore depend on the order of parentList.
                                        if (node.NotParentPipes != null)
                                        {
                                            if (node.NotParentPipes.Count > 0)
                                            {
                                                foreach (ParentPipe linkedNode in node.NotParentPipes)
                                                {
                                                    linkedNode.Structures = new List<Structure>();
                                                    linkedNode.Structures.Add(new Structure(true, pressure, equivalent, flow, drainageEquivalent, drainageFlow, 1, 0));


                                                }
                                            }
                                        }
                                        if (node.SubParentPipes != null)
                                        {
                                            if (node.SubParentPipes.Count > 0)
                                            {
                                                foreach (ParentPipe linkedNode in node.SubParentPipes)
                                                {
                                                    linkedNode.Structures = new List<Structure>();
                                                    linkedNode.Structures.Add(new Structure(true, pressure, equivalent, flow, drainageEquivalent, drainageFlow, 1, 0));

                                                }
                                            }
                                        }

                                    }
                                }
                            }
                           
                            // Each leaf starts a walk upward through Assignment; ancestors shared
                            // by several leaves are recomputed on each walk.
                            foreach (ParentPipe item in parents)
                            {

                                Assignment(con.Owner as Pipe, item, parentList);
                            }
                            // If anything throws before Commit, leaving the using block rolls this
                            // transaction back, while the transactions committed inside Assignment
                            // remain.
                            using (Transaction t = new Transaction(Doc, "赋值"))
                            {
                                t.Start();

                                List<ParentPipe> ventEntries = new List<ParentPipe>();
                                foreach (ParentPipe node in parentList)
                                {

                                    // Vent nodes are recognised by a 族 display string containing
                                    // 排气.
                                    if (node.Element.GetParameter("族").AsValueString().Contains("排气"))
                                    {
                                        ventEntries.Add(node);
                                    }
                                    // For Pipe nodes, the 给水当量 value written by Assignment (or
                                    // present on a leaf) is read back and passed with the whole
                                    // tree to SetPipeDiameterPar1.
                                    if (node.ParentType == ParentType.Pipe)
                                    {
                                        //当量
                                        double equivalent = node.Element.GetParameters("给水当量").FirstOrDefault().AsDouble();

                                        CommonUtil.SetPipeDiameterPar1(node.Element, null, equivalent, parentList);

                                    }


                                }
                                if (ventEntries != null && ventEntries.Count > 0)
                                {


                                    // Each vent node needs at least one NotParentPipes entry;
                                    // First() throws on a null or empty list, and control then
                                    // passes to the catch.
                                    foreach (var te in ventEntries)
                                    {
                                        // A vent fewer than three steps from the starting riser
                                        // leaves the steps past that riser null.
                                        ParentPipe firstParentPipe = te.NotParentPipes.First();
                                        ParentPipe secondParentPipe = firstParentPipe.NotParentPipes?.FirstOrDefault();
                                        ParentPipe towParentPipe = secondParentPipe?.NotParentPipes?.FirstOrDefault();

                                    }
                                }
                                t.Commit();
                            }


                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is shown to the user and also added to sb, so it appears again in
                    // the final dialog and in the log.
                    e.ShowExceptionMessage();
                    sb.AddLine(e.ExceptionMessage());
                }
                tg.Assimilate();
            }
            // Whatever sb holds at this point is written to the log and shown in a dialog titled
            // "a".
            if (sb.Length > 0)
            {
                log.Error(sb.ToString());
                TaskDialog.Show("a",sb.ToString());
            }
            if (sw.Length > 0)
            {
                TaskDialog.Show("a", sw.ToString());
            }

            return Result.Succeeded;
        }
        /// <summary>
        /// Walks from a node up through its first NotParentPipes entry. Each ancestor is recomputed
        /// as the sum of its children's first Structure, and that sum is written to the ancestor's
        /// parameters. Recursion stops when a node has no back-link or its first back-link is
        /// itself, so the depth equals the height of the tree. The pipe argument is only passed
        /// along.
        /// </summary>
        public void Assignment(Pipe pipe, ParentPipe parent, List<ParentPipe> parentPipes)
        {
            List<ParentPipe> parentPipess = parent.NotParentPipes;
            if (parentPipess != null)
            {
                if (parentPipess.Count > 0)
                {
                    // Only the first back-link is followed; any others are ignored.
                    ParentPipe parentPipe = parentPipess.First();
                    // These defaults are the child's own values and are used unchanged when the
                    // parent has no children list. In that case the parent simply takes the
                    // child's values.
                    double pressure = parent.Structures.First().pressure;
                    double equivalent = parent.Structures.First().equivalentJ;
                    double flow = parent.Structures.First().flowJ;
                    double drainageEquivalent = parent.Structures.First().equivalentP;
                    double drainageFlow = parent.Structures.First().flowP;
                    // Summing example: children carrying equivalents 0.5 and 1.0 and flows 0.1 and
                    // 0.2 give the parent 1.5 and 0.3. Pressure is summed the same way.
                    if (parentPipe.SubParentPipes != null)
                    {
                        if (parentPipe.SubParentPipes.Count > 0)
                        {
                            List<ParentPipe> pipes = new List<ParentPipe>();
                            foreach (ParentPipe i in parentPipe.SubParentPipes)
                            {

                                pipes.Add(i);
                            }
                            pressure = 0;
                            equivalent = 0;
                            flow = 0;
                            drainageEquivalent = 0;
                            drainageFlow = 0;
                            foreach (ParentPipe pipe1 in pipes)
                            {

                                bool yesno = false;
                                ParentPipe pipe2 = null;
                                // Each child is matched to its tree entry by element Id, taking
                                // the first match; a child not found in parentPipes adds nothing
                                // to the sums.
                                foreach (ParentPipe i in parentPipes)
                                {
                                    if (pipe1.Element.Id == i.Element.Id)
                                    {
                                        pipe2 = i;
                                        yesno = true;
                                        break;
                                    }
                                }
                                if (yesno)
                                {



                                    pressure += pipe2.Structures.First().pressure;
                                    equivalent += pipe2.Structures.First().equivalentJ;
                                    flow += pipe2.Structures.First().flowJ;
                                    drainageFlow += pipe2.Structures.First().flowP;
                                    drainageEquivalent += pipe2.Structures.First().equivalentP;
                                }
                               
                            }

                        }
                    }
                    // The sums replace the parent's Structures, so later walks through this parent
                    // read the new values.
                    parentPipe.Structures = new List<Structure>();
                    parentPipe.Structures.Add(new Structure(true, pressure, equivalent, flow, drainageEquivalent, drainageFlow, 1, 0));
                    // Each step commits its own transaction. This is why DoWork calls Assignment
                    // before opening its 赋值 transaction, since Revit allows only one open
                    // transaction at a time.
                    using (Transaction t = new Transaction(Doc, "添加参数数据"))
                    {
                        t.Start();
                        Element element = parentPipe.Element;
                        // Parameters missing on the element are skipped. The drainage sums are
                        // kept only in Structures and are never written to parameters.
                        if (element.GetParameter("工作压力") != null)
                        {
                            element.GetParameter("工作压力").Set(pressure);
                        }
                        if (element.GetParameter("额定流量") != null)
                        {
                            element.GetParameter("额定流量").Set(flow);
                        }
                        if (element.GetParameter("给水当量") != null)
                        {
                            element.GetParameter("给水当量").Set(equivalent);
                        }
                        t.Commit();
                    }
                    // A node that lists itself as its first parent ends the walk here.
                    if (parentPipe.Element.Id == parent.Element.Id)
                    {

                    }
                    else
                    {
                        // Moves one level up, with the freshly summed node now acting as the
                        // child.
                        Assignment(pipe, parentPipe, parentPipes);
                    }
                }
            }

        }
    }
}
