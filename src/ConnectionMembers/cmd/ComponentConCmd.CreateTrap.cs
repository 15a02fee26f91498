/*
 * Lays out supply piping from a hot/cold manifold to the fixtures in the given rooms, then ties
 * the manifold's main inlets into existing pipes. Fixtures are matched to inflow connectors, and
 * the manifold's outlets are sorted by distance from its axis and paired hot with cold. Fixtures
 * are ordered by their angle around a ray from the manifold toward a wall. Outlet pairs are handed
 * out in that order, and GetTheConnection and connectionRouting build the pipes in one
 * transaction. Crossing pipes are deleted and the layout is retried while the shu field stays
 * below 1.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.ui;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Windows.Controls;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Common;
using ObnoRex.RevitCommon.Entity.ECPyModuleEntity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Pipe;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.dicPlugUI;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using System.Text;
using ObnoRex.RevitCommon.ExportFunctional.RevitProjectInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using RevitApplicationCommon;

namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    public partial class ComponentConCmd : YjBaseCommand
    {
        /// <summary>
        /// 创建分集水器
        /// </summary>
        public void CreateTrap(Document Doc, List<Room> rooms, FamilyInstance trap, List<FamilyInstance> instanceList, PipeType pipeType, List<Pipe> pipes , out StringBuilder errMessage, out StringBuilder userMessage)
        {
            // Both outputs start empty. The WallToRelyOn, GetTheConnection and connectionRouting
            // calls below assign errMessage again through their out parameters, and
            // connectionRouting also assigns userMessage, so the caller sees only what the last of
            // those calls wrote.
            errMessage = new StringBuilder();
            userMessage = new StringBuilder();

            // Two lists are filled from the rooms' elements. angleList takes angle valves and
            // faucets, and toiletList takes the fixtures to be supplied: basins, toilets, showers
            // and collectors.
            List<FamilyInstance> angleList = new List<FamilyInstance>();
            List<FamilyInstance> toiletList = new List<FamilyInstance>();

            foreach (Room r in rooms)
            {
                List<ElementId> eleLIds = r.GetAllElements(Doc);

                foreach (ElementId eId in eleLIds)
                {
                    Element elem = Doc.GetElement(eId);

                    if (elem is FamilyInstance)
                    {
                        FamilyInstance fami = Doc.GetElement(eId) as FamilyInstance;
                        // Classification is a substring match on the family name read through the
                        // "族" parameter. A name that matches both groups lands in toiletList,
                        // because the fixture test runs first. Family instances that match neither
                        // group are ignored.
                        string str = fami.GetParameter("族").AsValueString();
                        if (str.Contains("洗面") || str.Contains("马桶") || str.Contains("坐便器") || str.Contains("淋浴") || str.Contains("集热器"))
                        {
                            toiletList.Add(fami);
                        }
                        else if (str.Contains("角阀") || str.Contains("水龙头"))
                        {
                            angleList.Add(fami);
                        }
                    }
                }
            }



            //获取房间中的墙（洗漱间、厨房）
            Line wline = null;
            // These are the walls bounding the manifold's own room. The loop below keeps the
            // nearest one that runs parallel to the manifold, flattened to Z = 0, as wline, which
            // is later passed to GetTheConnection.
            List<Wall> intersectWalls = ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(trap.Room.GetBoundsIsWall(Doc));
            XYZ trPoint = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(trap);
            double minDistance = double.MaxValue;

            XYZ normal = trap.HandOrientation.GetNormal();
            foreach (Wall wall in intersectWalls)
            {
                Line wallLine = wall.GetCurve().GetLine();
                // The distance test comes before the direction test, so a closer wall that is not
                // parallel is skipped without lowering minDistance. If no bounding wall is
                // parallel to HandOrientation, wline stays null.
                if (wallLine.Distance(trPoint) < minDistance)
                {
                    XYZ normal1 = wallLine.Direction.GetNormal();
                    // A wall counts as parallel when its direction matches the manifold's
                    // HandOrientation, or its reverse, within 0.001. Either orientation of the
                    // wall line is therefore accepted.
                    if ((!normal1.IsEqual(normal, 0.001)) && (!normal1.IsEqual(normal.Negate(), 0.001)))
                    {
                        continue;
                    }
                    minDistance = wallLine.Distance(trPoint);
                    wline = wallLine;
                    wline = wline.UniteZ(0.0);
                }
                else
                {
                    continue;
                }
            }

            // Maps every fixture to the inflow connectors its supply pipes must reach: the In
            // connectors of the valves tied to it, or else its own. Each fixture in toiletList
            // gets exactly one entry here, even if its list ends up empty.
            Dictionary<FamilyInstance, List<Connector>> toiletAndtrapConnectorDic = new Dictionary<FamilyInstance, List<Connector>>();

            foreach (FamilyInstance toilet in toiletList)
            {
                List<Connector> inflowConnectors = new List<Connector>();
                foreach (FamilyInstance angle in angleList)
                {
                    DFAngleValueInfoEntity m_AngleData = new DFAngleValueInfoEntity();
                    // The valve-to-fixture link is read from data stored on the valve: its
                    // MemberId must equal the fixture's integer element id. The In connectors of
                    // every matching valve are gathered, so a fixture with both a hot and a cold
                    // valve gets both.
                    StoreDateInfoRepair.RevitDateGet(Doc,angle.Id,m_AngleData);
                    int memberId = Convert.ToInt32(m_AngleData.MemberId);
                    if (toilet.Id.IntegerValue == memberId)
                    {
                        foreach (Connector c in angle.MEPModel.ConnectorManager.Connectors)
                        {
                            if (c.Direction == FlowDirectionType.In)
                            {
                                inflowConnectors.Add(c);
                            }
                        }
                    }
                }
                // inflowConnectors is never null here. When no angle valve names this fixture through its
                // MemberId, the fixture's own inflow connectors are used instead.
                if (inflowConnectors != null && inflowConnectors.Count > 0)
                {
                    toiletAndtrapConnectorDic.Add(toilet, inflowConnectors);
                }
                else
                {
                    foreach (Connector cn in toilet.MEPModel.ConnectorManager.Connectors)
                    {
                        if (cn.Direction == FlowDirectionType.In)
                        {
                            inflowConnectors.Add(cn);
                        }
                    }
                    toiletAndtrapConnectorDic.Add(toilet, inflowConnectors);
                }

            }

            // The manifold must offer more outlets than there are fixtures. Example: 3 fixtures
            // and an outlet count of 3 gives 3 <= 3, so the parameter is set to 4; with 5 outlets
            // nothing changes. The change is committed before the manifold's connectors are read
            // below.
            double count = trap.GetParameter("出口管数量").AsInteger();
            double toiletCount = toiletAndtrapConnectorDic.Keys.Count;
            if (count <= toiletCount)
            {
                using (Transaction transaction = new Transaction(Doc, "更改分水器出口数量"))
                {
                    transaction.Start();
                    trap.GetParameter("出口管数量").Set((int)toiletCount + 1);
                    transaction.Commit();
                }
            }



            //接头起点到终点的顺序进行排序          
            Dictionary<double, Connector> con1Dic = new Dictionary<double, Connector>();
            Dictionary<Connector, Connector> trapConDic = new Dictionary<Connector, Connector>();

            List<Connector> con2Dic = new List<Connector>();
            List<Connector> conDEC = new List<Connector>();
            Connector disicc = null;
            Connector disicc2 = null;
            // Splits the manifold's connectors by radius. Those whose radius equals the constant
            // exactly go to con2Dic, which later serves as the main inlets; the rest go to conDEC
            // as branch outlets. Because the comparison is an exact double match, a connector of
            // any other size, however close, counts as an outlet.
            foreach (Connector con in trap.MEPModel.ConnectorManager.Connectors)
            {
                if (con.Radius == 0.03280839895013123)
                {
                    // disicc is the first cold-water main inlet and disicc2 the first cold-water
                    // outlet. As soon as both are found, trapConDic receives the single pair
                    // (disicc, disicc2), and the Count check keeps it from growing after that.
                    if (disicc == null)
                    {
                        if (con.PipeSystemType == PipeSystemType.DomesticColdWater)
                        {
                            disicc = con;
                        }
                    }

                    con2Dic.Add(con);
                }
                else
                {
                    if (disicc2 == null)
                    {
                        if (con.PipeSystemType == PipeSystemType.DomesticColdWater)
                        {
                            disicc2 = con;
                        }

                    }

                    conDEC.Add(con);
                }
                if (trapConDic.Count == 0)
                {
                    if (disicc2 != null && disicc != null)
                    {
                        trapConDic.Add(disicc, disicc2);
                    }
                }

            }


            XYZ trapPoint = trap.FacingOrientation;

            // The manifold axis passes through the first main inlet along FacingOrientation. The
            // 25-unit end point only gives CreateBound a non-degenerate segment before MakeUnbound
            // turns it into an infinite line. con2Dic must be non-empty here, or First throws.
            XYZ trapStart = con2Dic.First().Origin;
            XYZ trapEnd = trapStart + trapPoint * 25;
            Line trapXLine = Line.CreateBound(trapStart, trapEnd);
            
            trapXLine.MakeUnbound();


            foreach (Connector cn in conDEC)
            {
                // Each outlet is dropped to the axis height, so the distance measures only the
                // horizontal offset from the axis.
                XYZ point = new XYZ(cn.Origin.X,cn.Origin.Y,trapStart.Z);
                double distance = trapXLine.Distance(point);
                // The distance from the manifold axis is used as the key. An outlet at the same
                // distance as one before it (stacked or mirrored) is keyed a hair farther, so both
                // are kept, in the order met.
                while (con1Dic.ContainsKey(distance)) distance += 1e-9;
                con1Dic.Add(distance, cn);
            }

            // The dictionary is rebuilt in ascending distance. First and Last below are then the
            // outlets nearest to and farthest from the axis, and the pairing loop scans outlets in
            // this order.
            con1Dic = con1Dic.OrderBy(o => o.Key).ToDictionary(p => p.Key, o => o.Value);

            Room rm = trap.Room;
            // Flattens the room's per-boundary wall/curve dictionaries into one map.
            // GetWallByPoint then returns through ref the wall element and curve chosen for the
            // manifold's point. The unbounded curve is the wall line used for the reference ray
            // and for the inlet spacing below.
            List<Dictionary<Wall, Curve>> wdiPoints = rm.GetWallAndCurve(Doc);
            Dictionary<Element, Curve> WallDIC = new Dictionary<Element, Curve>();
            foreach (Dictionary<Wall, Curve> wallpoints in wdiPoints)
            {
                foreach (KeyValuePair<Wall, Curve> wallpoint in wallpoints)
                {
                    WallDIC.Add(wallpoint.Key, wallpoint.Value);
                }
            }
            Element ele = null;
            Curve CUr = null;
            GetWallByPoint(trap.GetPoint(), WallDIC, ref ele, ref CUr);
            Line line = CUr.GetLine();
            line.GetEndPoint(0).UniteZ(0.0);
            line.GetEndPoint(1).UniteZ(0.0);
            line.MakeUnbound();


            // posit lies half the manifold length ("分集水器长度") from the cold main inlet, toward the
            // first cold outlet, using the single pair in trapConDic. Example: a length of 2.0
            // puts posit 1.0 from that inlet along the direction between them. Both connectors
            // must exist, or start and end stay null and CreateBound fails.
            double par = trap.GetParameter("分集水器长度").AsDouble();
            XYZ start = null;
            XYZ end = null;
            foreach (KeyValuePair<Connector, Connector> pair in trapConDic)
            {
                start = new XYZ(pair.Key.Origin.X, pair.Key.Origin.Y, 0.0);
                end = new XYZ(pair.Value.Origin.X, pair.Value.Origin.Y, 0.0);
            }


            XYZ dirc = Line.CreateBound(start, end).Direction;
            XYZ posit = start + dirc * (par / 2);
            posit.UniteZ(0.0);

            // LinGet is the reference ray for all fixture angles. It starts at posit and points
            // toward posit's projection on the chosen wall line, 25 units long.
            XYZ intPoint = line.Project(posit).XYZPoint;
            XYZ direction = posit.GetVector(intPoint);
            XYZ end1 = posit + direction * 25;
            Line LinGet = Line.CreateBound(posit, end1);

            // The nearest and farthest outlets are remembered so that the second pairing pass can
            // leave them out.
            Connector comCongle = con1Dic.First().Value;
            Connector comCongle2 = con1Dic.Last().Value;


            Dictionary<double, Connector> con1Di = new Dictionary<double, Connector>();
            Dictionary<Connector, Connector> trapConDi = new Dictionary<Connector, Connector>();



            // Pairs outlets hot with cold. Each pass walks the remaining outlets in distance
            // order, remembering the latest cold and the latest hot outlet. Once both are set, it
            // stores hot -> cold in trapConDi, moves both into con1Di, removes them and sets i to
            // -1 so the scan restarts. Example: cold 0.1, cold 0.2, hot 0.3, cold 0.4, hot 0.5
            // gives (hot 0.3, cold 0.2), then (hot 0.5, cold 0.4); cold 0.1 stays unpaired in
            // con1Dic.
            for (int i = 0; i < con1Dic.Count; i++)
            {
                Connector coldCon = null;
                Connector hotCon = null;
                double coldKey = 0;
                double hotKey = 0;
                foreach (KeyValuePair<double, Connector> connpair in con1Dic)
                {
                    if (connpair.Value.PipeSystemType == PipeSystemType.DomesticColdWater)
                    {
                        coldCon = connpair.Value;
                        coldKey = connpair.Key;
                    }
                    if (connpair.Value.PipeSystemType == PipeSystemType.DomesticHotWater)
                    {
                        hotCon = connpair.Value;
                        hotKey = connpair.Key;
                    }

                    if (coldCon != null && hotCon != null)
                    {
                        trapConDi.Add(hotCon, coldCon);
                        con1Di.Add(coldKey, coldCon);
                        con1Di.Add(hotKey, hotCon);
                        // Removing entries from con1Dic while enumerating it works only because
                        // the break right after leaves the foreach before the enumerator moves on.
                        con1Dic.Remove(coldKey);
                        con1Dic.Remove(hotKey);
                        i = -1;
                        break;
                    }
                }

            }

            //给冷热出水口进行排序
            con1Di = con1Di.OrderBy(o => o.Key).ToDictionary(p => p.Key, o => o.Value);
            Dictionary<Connector, Connector> trapConDiSorted = new Dictionary<Connector, Connector>();
            // Repeats the pairing over con1Di, the outlets already paired above, but drops any
            // outlet at the position of the nearest or farthest outlet. The result,
            // trapConDiSorted, is the alternative set of pairs. Dropping an outlet does not reset
            // i; only a completed pair restarts the scan.
            for (int i = 0; i < con1Di.Count; i++)
            {
                Connector coldCon = null;
                Connector hotCon = null;
                double coldKey = 0;
                double hotKey = 0;
                foreach (KeyValuePair<double, Connector> connpair in con1Di)
                {
                    if (connpair.Value.Origin.IsEqual(comCongle.Origin, 0.001) || connpair.Value.Origin.IsEqual(comCongle2.Origin, 0.001))
                    {
                        con1Di.Remove(connpair.Key);
                        break;
                    }
                    if (connpair.Value.PipeSystemType == PipeSystemType.DomesticColdWater)
                    {
                        coldCon = connpair.Value;
                        coldKey = connpair.Key;
                    }
                    if (connpair.Value.PipeSystemType == PipeSystemType.DomesticHotWater)
                    {
                        hotCon = connpair.Value;
                        hotKey = connpair.Key;
                    }

                    if (coldCon != null && hotCon != null)
                    {
                        trapConDiSorted.Add(hotCon, coldCon);
                        con1Di.Remove(coldKey);
                        con1Di.Remove(hotKey);
                        i = -1;
                        break;
                    }
                }
            }

            // Gives each fixture the angle between LinGet and the ray from posit to the fixture,
            // lifted to posit's height. Fixtures are later served in the order of these angles,
            // and the test against 180 further down splits them into two groups.
            Dictionary<FamilyInstance, double> toiletAndTrapAngleDic = new Dictionary<FamilyInstance, double>();
            foreach (KeyValuePair<FamilyInstance,List<Connector>> pairToi in toiletAndtrapConnectorDic)
            {
                XYZ instancePoint = pairToi.Key.GetPoint();
                instancePoint = new XYZ(instancePoint.X,instancePoint.Y,posit.Z);
                Line instanLine = Line.CreateBound(posit,instancePoint);

                LinGet = LinGet.UniteZ(posit.Z);
                double angle = instanLine.GetAngle(LinGet);
                toiletAndTrapAngleDic.Add(pairToi.Key,angle);
            }
            XYZ COOLWATER = null;
            XYZ HOTWATER = null;
            Connector mainCON = null;
            Connector mainConT = null;
            // Picks the cold and hot main inlets; if there are several of one type, the last one
            // enumerated wins. Both must exist, because COOLWATER and HOTWATER are dereferenced
            // right after.
            foreach (Connector connMain in con2Dic)
            {
                if (connMain.PipeSystemType == PipeSystemType.DomesticColdWater)
                {
                    COOLWATER = connMain.Origin;
                    mainCON = connMain;
                }else if (connMain.PipeSystemType == PipeSystemType.DomesticHotWater)
                {
                    HOTWATER = connMain.Origin;
                    mainConT = connMain;
                }
            }
            COOLWATER = new XYZ(COOLWATER.X, COOLWATER.Y, 0.0);
            HOTWATER = new XYZ(HOTWATER.X, HOTWATER.Y, 0.0);
            // Each inlet is projected onto the wall line, and its spacing is its distance to that
            // projection, rounded to one decimal in Revit internal units. Example: offsets of 1.23
            // and 1.48 round to 1.2 and 1.5, so the cold inlet counts as closer.
            XYZ COOrigin = line.Project(COOLWATER).XYZPoint;
            XYZ HOOlrigin = line.Project(HOTWATER).XYZPoint;
            COOLWATER = COOLWATER.UniteZ(COOrigin.Z);
            HOTWATER = HOTWATER.UniteZ(HOOlrigin.Z);
            //计算间距
            double spacingCOOHOT = Math.Round(COOrigin.DistanceTo(COOLWATER),1);
            double spacingHOToCOO = Math.Round(HOOlrigin.DistanceTo(HOTWATER),1);
            Connector chosenMainCon = null;

            //门旁边考虑
            Room doorr = trap.Room;
            // The first door of the manifold's room decides whether spacing is measured to the
            // door instead; the room must have a door, or First throws. When IsVertical holds for
            // the manifold's and the door's FacingOrientation, both spacings become distances from
            // the inlets to the door's point, and tagDoor is set.
            FamilyInstance doorT = doorr.GetDoors(Doc).First();
            XYZ inside = doorT.FacingOrientation;
            bool tagDoor = false;
            if (trapPoint.IsVertical(inside))
            {
                spacingCOOHOT = Math.Round(COOLWATER.DistanceTo(doorT.GetPoint()), 1);
                spacingHOToCOO = Math.Round(HOTWATER.DistanceTo(doorT.GetPoint()), 1);
                tagDoor = true;
            }

            // The closer inlet sets both the fixture order and the chosen main inlet. If cold is
            // closer, angles run ascending; the hot inlet is chosen near a door, the cold one
            // otherwise. If hot is closer, or on a tie, angles run descending; the hot inlet is
            // chosen without a door, the cold one with a door. Example: spacings 1.2 and 1.5 with
            // no door give ascending order and the cold inlet.
            if (spacingCOOHOT < spacingHOToCOO)
            {         
                toiletAndTrapAngleDic = toiletAndTrapAngleDic.OrderBy(o => o.Value).ToDictionary(p => p.Key, o => o.Value);
                //主管反向找水管连接
                if (tagDoor == true)
                {
                    chosenMainCon = mainConT;
                }
                else
                {
                    chosenMainCon = mainCON;
                }

            }
            else
            {
                toiletAndTrapAngleDic = toiletAndTrapAngleDic.OrderByDescending(o => o.Value).ToDictionary(p => p.Key, o => o.Value);             
                if (tagDoor == false)
                {
                    chosenMainCon = mainConT;
                }
                else
                {
                    chosenMainCon = mainCON;
                }
                
            }

            bool tagRo2 = true;
            // tagRo2 is true when the wall from WallToRelyOn is not IsVertical to the host wall of
            // the first door in a fixture's room. It is overwritten for each fixture, so only the
            // last fixture in the dictionary counts. Every fixture's room needs a door hosted by a
            // wall.
            foreach (FamilyInstance toiletKey in toiletAndtrapConnectorDic.Keys)
            {
                Room cl = toiletKey.Room;
                List<FamilyInstance> fis = cl.GetDoors(Doc);
                Wall mainW = fis.First().Host as Wall;
                Wall relyOn = CreateHorizontalSewagePipeCmd.WallToRelyOn(rm, trap, out errMessage);
                if (!relyOn.GetCurve().GetLine().IsVertical(mainW.GetCurve().GetLine()))
                {
                    tagRo2 = true;
                }
                else
                {
                    tagRo2 = false;
                }
            }

            // LookFordec is set only when the chosen main inlet is cold. Together with tagRo2, it
            // decides which pair set is tried first.
            bool LookFordec = false;
            if (chosenMainCon.PipeSystemType == PipeSystemType.DomesticColdWater)
            {
                LookFordec = true;
            }

            // Copies of both pair dictionaries are kept because the assignment below removes pairs
            // as it hands them out; a retry puts these copies back. After a restore, the copy
            // object itself becomes the working dictionary.
            Dictionary<Connector, Connector> dicturoo = new Dictionary<Connector, Connector>();
            foreach (KeyValuePair<Connector,Connector> pair in trapConDi)
            {
                dicturoo.Add(pair.Key,pair.Value);
            }

            Dictionary<Connector, Connector> dicturoo2 = new Dictionary<Connector, Connector>();
            foreach (KeyValuePair<Connector, Connector> pair in trapConDiSorted)
            {
                dicturoo2.Add(pair.Key, pair.Value);
            }
            // Each pass assigns outlet pairs to fixtures, creates the pipes and checks them for
            // crossings. It leaves through the break at the end unless a crossing triggers a
            // retry, which deletes the new pipes and runs the pass again.
            while (true)
            {
                Dictionary<Connector, Connector> trapConDicnew = new Dictionary<Connector, Connector>();
                List<Line> testCoolHot = new List<Line>();

                // The first branch hands out trapConDi's pairs and falls back to trapConDiSorted;
                // the else branch does the opposite. The fallback runs only when the two test
                // lines built for two-connector fixtures intersect.
                if (LookFordec == true || tagRo2 == true)
                {
                    //重新找管道方向
                    foreach (KeyValuePair<FamilyInstance, double> angCon in toiletAndTrapAngleDic)
                    {
                        // Collects the current fixture's connectors. Fixtures are visited in the
                        // angle order set above.
                        List<Connector> cons2Dic = new List<Connector>();
                        foreach (KeyValuePair<FamilyInstance, List<Connector>> toCon in toiletAndtrapConnectorDic)
                        {
                            if (angCon.Key.Id == toCon.Key.Id)
                            {
                                foreach (Connector fixtureCon in toCon.Value)
                                {
                                    cons2Dic.Add(fixtureCon);
                                }
                            }
                        }
                        int m = 0;
                        if (cons2Dic != null && cons2Dic.Count > 0)
                        {
                            // Each fixture takes the first pair still left and then removes it, so
                            // fixtures use up pairs one at a time in angle order. Example: with
                            // fixtures at angles 30 and 90 in ascending order and pairs P1, P2
                            // left, the first gets P1 and the second P2. A cold fixture connector
                            // is mapped from the pair's cold outlet (Value); any other connector
                            // is mapped from its hot outlet (Key).
                            foreach (KeyValuePair<Connector, Connector> c3 in trapConDi)
                            {
                                foreach (Connector c4 in cons2Dic)
                                {
                                    if (c4.PipeSystemType == PipeSystemType.DomesticColdWater)
                                    {
                                        if (!trapConDicnew.ContainsKey(c3.Value))
                                        {
                                            trapConDicnew.Add(c3.Value, c4);
                                            // For a fixture with exactly two connectors, up to two
                                            // flattened test lines are recorded. Both start at the
                                            // pair's cold outlet and end at the fixture connector.
                                            // testCoolHot is not reset between fixtures, so the
                                            // test below fires only when the total is exactly two.
                                            if (cons2Dic.Count == 2)
                                            {
                                                if (m < 2)
                                                {
                                                    XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                    XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                    testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                    m++;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!trapConDicnew.ContainsKey(c3.Key))
                                        {
                                            trapConDicnew.Add(c3.Key, c4);
                                            if (cons2Dic.Count == 2)
                                            {
                                                if (m < 2)
                                                {
                                                    XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                    XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                    testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                    m++;
                                                }
                                            }
                                        }
                                    }
                                }
                                trapConDi.Remove(c3.Key);
                                break;
                            }
                        }
                    }
                    if (testCoolHot.Count == 2)
                    {
                        // If the two test lines intersect, the assignment is thrown away and
                        // rebuilt from trapConDiSorted in the same angle order.
                        XYZ coolHotIntersection = testCoolHot.First().GetIntersectionPoint(testCoolHot.Last(), 0.0, false);
                        if (coolHotIntersection != null)
                        {
                            trapConDicnew.Clear();
                            foreach (KeyValuePair<FamilyInstance, double> angCon in toiletAndTrapAngleDic)
                            {
                                List<Connector> cons2Dic = new List<Connector>();
                                foreach (KeyValuePair<FamilyInstance, List<Connector>> toCon in toiletAndtrapConnectorDic)
                                {
                                    if (angCon.Key.Id == toCon.Key.Id)
                                    {
                                        foreach (Connector fixtureCon in toCon.Value)
                                        {
                                            cons2Dic.Add(fixtureCon);
                                        }
                                    }
                                }
                                int m2 = 0;
                                if (cons2Dic != null)
                                {
                                    foreach (KeyValuePair<Connector, Connector> c3 in trapConDiSorted)
                                    {
                                        foreach (Connector c4 in cons2Dic)
                                        {
                                            if (c4.PipeSystemType == PipeSystemType.DomesticColdWater)
                                            {

                                                trapConDicnew.Add(c3.Value, c4);
                                                if (cons2Dic.Count == 2)
                                                {
                                                    if (m2 < 2)
                                                    {
                                                        XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                        XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                        testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                        m2++;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                trapConDicnew.Add(c3.Key, c4);
                                                if (cons2Dic.Count == 2)
                                                {
                                                    if (m2 < 2)
                                                    {
                                                        XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                        XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                        testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                        m2++;
                                                    }
                                                }
                                            }
                                        }
                                        trapConDiSorted.Remove(c3.Key);
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    //重新找管道方向
                    foreach (KeyValuePair<FamilyInstance, double> angCon in toiletAndTrapAngleDic)
                    {
                        // This is the same assignment, but it starts from trapConDiSorted, so the
                        // nearest and farthest outlets are not handed out. Its fallback switches
                        // to trapConDi.
                        List<Connector> cons2Dic = new List<Connector>();
                        foreach (KeyValuePair<FamilyInstance, List<Connector>> toCon in toiletAndtrapConnectorDic)
                        {
                            if (angCon.Key.Id == toCon.Key.Id)
                            {
                                foreach (Connector fixtureCon in toCon.Value)
                                {
                                    cons2Dic.Add(fixtureCon);
                                }
                            }
                        }
                        int m = 0;
                        // Unlike the first loop, this check does not skip an empty connector list.
                        // A fixture without connectors therefore still uses up a pair.
                        if (cons2Dic != null)
                        {
                            foreach (KeyValuePair<Connector, Connector> c3 in trapConDiSorted)
                            {
                                foreach (Connector c4 in cons2Dic)
                                {
                                    if (c4.PipeSystemType == PipeSystemType.DomesticColdWater)
                                    {
                                        trapConDicnew.Add(c3.Value, c4);
                                        if (cons2Dic.Count == 2)
                                        {
                                            if (m < 2)
                                            {
                                                XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                m++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        trapConDicnew.Add(c3.Key, c4);
                                        if (cons2Dic.Count == 2)
                                        {
                                            if (m < 2)
                                            {
                                                XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                m++;
                                            }
                                        }
                                    }
                                }
                                trapConDiSorted.Remove(c3.Key);
                                break;
                            }
                        }
                    }
                    if (testCoolHot.Count == 2)
                    {
                        // The fallback for this branch rebuilds the assignment from trapConDi.
                        XYZ coolHotIntersection = testCoolHot.First().GetIntersectionPoint(testCoolHot.Last(), 0.0, false);
                        if (coolHotIntersection != null)
                        {
                            trapConDicnew.Clear();
                            foreach (KeyValuePair<FamilyInstance, double> angCon in toiletAndTrapAngleDic)
                            {
                                List<Connector> cons2Dic = new List<Connector>();
                                foreach (KeyValuePair<FamilyInstance, List<Connector>> toCon in toiletAndtrapConnectorDic)
                                {
                                    if (angCon.Key.Id == toCon.Key.Id)
                                    {
                                        foreach (Connector fixtureCon in toCon.Value)
                                        {
                                            cons2Dic.Add(fixtureCon);
                                        }
                                    }
                                }
                                int m = 0;
                                if (cons2Dic != null)
                                {
                                    foreach (KeyValuePair<Connector, Connector> c3 in trapConDi)
                                    {
                                        foreach (Connector c4 in cons2Dic)
                                        {
                                            if (c4.PipeSystemType == PipeSystemType.DomesticColdWater)
                                            {
                                                trapConDicnew.Add(c3.Value, c4);
                                                if (cons2Dic.Count == 2)
                                                {
                                                    if (m < 2)
                                                    {
                                                        XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                        XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                        testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                        m++;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                trapConDicnew.Add(c3.Key, c4);
                                                if (cons2Dic.Count == 2)
                                                {
                                                    if (m < 2)
                                                    {
                                                        XYZ startLin4 = new XYZ(c3.Value.Origin.X, c3.Value.Origin.Y, 0.0);
                                                        XYZ endLin4 = new XYZ(c4.Origin.X, c4.Origin.Y, 0.0);
                                                        testCoolHot.Add(Line.CreateBound(startLin4, endLin4));
                                                        m++;
                                                    }
                                                }
                                            }
                                        }
                                        trapConDi.Remove(c3.Key);
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }

                Dictionary<Connector, Connector> con1Dic2 = new Dictionary<Connector, Connector>();
                Dictionary<Connector, Connector> trapConDic2 = new Dictionary<Connector, Connector>();
                // Splits the assignment by side of the reference ray. Fixtures with an angle above
                // 180 send their outlet -> connector entries to con1Dic2, and the rest go to
                // trapConDic2. An entry is matched to its fixture by connector origin within
                // 0.001.
                foreach (KeyValuePair<FamilyInstance, double> angleAndcon in toiletAndTrapAngleDic)
                {
                    if (angleAndcon.Value > 180)
                    {
                        foreach (KeyValuePair<FamilyInstance, List<Connector>> cpair in toiletAndtrapConnectorDic)
                        {
                            if (cpair.Key.Id == angleAndcon.Key.Id)
                            {
                                foreach (Connector c2 in cpair.Value)
                                {
                                    foreach (KeyValuePair<Connector, Connector> c3 in trapConDicnew)
                                    {
                                        if (c3.Value.Origin.IsEqual(c2.Origin, 0.001))
                                        {
                                            con1Dic2.Add(c3.Key, c3.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<FamilyInstance, List<Connector>> cpair in toiletAndtrapConnectorDic)
                        {
                            if (cpair.Key.Id == angleAndcon.Key.Id)
                            {
                                foreach (Connector c2 in cpair.Value)
                                {
                                    foreach (KeyValuePair<Connector, Connector> c3 in trapConDicnew)
                                    {
                                        if (c3.Value.Origin.IsEqual(c2.Origin, 0.001))
                                        {
                                            trapConDic2.Add(c3.Key, c3.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Each pair is wrapped in its own one-entry dictionary and used as a key.
                // Dictionaries compare by reference, so pairs with equal angles stay separate. The
                // angle is measured between LinGet and the ray from posit to the fixture
                // connector, both flattened to Z = 0.
                Dictionary<Dictionary<Connector, Connector>, double> coldicDict = new Dictionary<Dictionary<Connector, Connector>, double>();
                LinGet = LinGet.UniteZ(0.0);
                foreach (KeyValuePair<Connector, Connector> coppair in con1Dic2)
                {
                    Dictionary<Connector, Connector> connectorPairKey = new Dictionary<Connector, Connector>();
                    connectorPairKey.Add(coppair.Key, coppair.Value);
                    XYZ endLin = new XYZ(coppair.Value.Origin.X, coppair.Value.Origin.Y, posit.Z);
                    Line lline = Line.CreateBound(posit, endLin);
                    lline = lline.UniteZ(0.0);
                    double angle = lline.GetAngle(LinGet);
                    coldicDict.Add(connectorPairKey, angle);
                }

                Dictionary<Dictionary<Connector, Connector>, double> hotdicDict = new Dictionary<Dictionary<Connector, Connector>, double>();
                foreach (KeyValuePair<Connector, Connector> coppair in trapConDic2)
                {
                    Dictionary<Connector, Connector> connectorPairKey = new Dictionary<Connector, Connector>();
                    connectorPairKey.Add(coppair.Key, coppair.Value);
                    XYZ endLin = new XYZ(coppair.Value.Origin.X, coppair.Value.Origin.Y, posit.Z);
                    Line lline = Line.CreateBound(posit, endLin);
                    // For this group, LinGet is lifted to the connector's height and the ray is
                    // left unflattened, instead of flattening both as in the loop above.
                    LinGet = LinGet.UniteZ(endLin.Z);
                    double angle = lline.GetAngle(LinGet);
                    hotdicDict.Add(connectorPairKey, angle);
                }

                // Turns each entry into an AngleAndSpaceEntity holding the pair, its angle and the
                // distance from the manifold's point to the fixture connector, then sorts by
                // angle. The inner foreach reads only the single entry each key holds.
                List<AngleAndSpaceEntity> disPairList = new List<AngleAndSpaceEntity>();

                foreach (KeyValuePair<Dictionary<Connector, Connector>, double> pairAngle in hotdicDict)
                {
                    AngleAndSpaceEntity anSpEn = new AngleAndSpaceEntity();
                    XYZ points = trap.GetPoint();
                    double space = 0.0;
                    Dictionary<Connector, Connector> disKV = new Dictionary<Connector, Connector>();


                    foreach (KeyValuePair<Connector, Connector> coopair in pairAngle.Key)
                    {
                        space = points.DistanceTo(coopair.Value.Origin);
                        disKV.Add(coopair.Key, coopair.Value);
                        anSpEn.angle = pairAngle.Value;
                        anSpEn.connANdConn = disKV;
                        anSpEn.space = space;
                        break;
                    }
                    disPairList.Add(anSpEn);
                }

                disPairList = disPairList.OrderBy(x => x.angle).ToList();





                Dictionary<Dictionary<Connector, Connector>, double> coldicDict2 = new Dictionary<Dictionary<Connector, Connector>, double>();

                // Builds coldicDict2 from the hotdicDict entries in angle order. Entries with
                // exactly the same angle are added together, nearest first, and later entries
                // whose angle is already present are skipped. Example: angles 10, 25 and 25 with
                // spaces 3.0 and 1.5 give 10, then 25 at 1.5, then 25 at 3.0.
                for (int i = 0; i < disPairList.Count; i++)
                {
                    bool no = true;


                    foreach (KeyValuePair<Dictionary<Connector, Connector>, double> coppair in coldicDict2)
                    {
                        if (coppair.Value == disPairList[i].angle)
                        {
                            no = false;
                            break;
                        }
                    }
                    if (no == false)
                    {
                        continue;
                    }
                    List<AngleAndSpaceEntity> angleSpaceList = new List<AngleAndSpaceEntity>();
                    int count2 = 0;
                    for (int j = 0; j < disPairList.Count; j++)
                    {
                        if (disPairList[i].angle == disPairList[j].angle)
                        {
                            count2++;
                            angleSpaceList.Add(disPairList[j]);
                        }
                    }


                    if (count2 == 1)
                    {
                        coldicDict2.Add(disPairList[i].connANdConn, disPairList[i].angle);
                    }
                    else if (count2 > 1)
                    {
                        angleSpaceList = angleSpaceList.OrderBy(x => x.space).ToList();
                        foreach (AngleAndSpaceEntity anSpace in angleSpaceList)
                        {
                            coldicDict2.Add(anSpace.connANdConn, anSpace.angle);
                        }
                    }

                }

                List<AngleAndSpaceEntity> disPairList2 = new List<AngleAndSpaceEntity>();

                // The same ordering is applied to the coldicDict entries to produce hotdicDict2.
                // hotdicDict2 thus holds the group with angles above 180, and coldicDict2 the
                // rest.
                foreach (KeyValuePair<Dictionary<Connector, Connector>, double> pairAngle in coldicDict)
                {
                    AngleAndSpaceEntity anSpEn = new AngleAndSpaceEntity();
                    XYZ points = trap.GetPoint();
                    double space = 0.0;
                    Dictionary<Connector, Connector> disKV = new Dictionary<Connector, Connector>();

                    foreach (KeyValuePair<Connector, Connector> coopair in pairAngle.Key)
                    {
                        space = points.DistanceTo(coopair.Value.Origin);
                        disKV.Add(coopair.Key, coopair.Value);
                        anSpEn.angle = pairAngle.Value;
                        anSpEn.connANdConn = disKV;
                        anSpEn.space = space;
                        break;
                    }
                    disPairList2.Add(anSpEn);
                }

                disPairList2 = disPairList2.OrderBy(x => x.angle).ToList();

                Dictionary<Dictionary<Connector, Connector>, double> hotdicDict2 = new Dictionary<Dictionary<Connector, Connector>, double>();


                for (int i = 0; i < disPairList2.Count; i++)
                {
                    bool no = true;
                    foreach (KeyValuePair<Dictionary<Connector, Connector>, double> coppair in hotdicDict2)
                    {
                        if (coppair.Value == disPairList2[i].angle)
                        {
                            no = false;
                            break;
                        }
                    }
                    if (no == false)
                    {
                        continue;
                    }
                    List<AngleAndSpaceEntity> angleSpaceList = new List<AngleAndSpaceEntity>();
                    int count2 = 0;
                    for (int j = 0; j < disPairList2.Count; j++)
                    {
                        if (disPairList2[i].angle == disPairList2[j].angle)
                        {
                            count2++;
                            angleSpaceList.Add(disPairList2[j]);
                        }
                    }


                    if (count2 == 1)
                    {
                        hotdicDict2.Add(disPairList2[i].connANdConn, disPairList2[i].angle);
                    }
                    else if (count2 > 1)
                    {
                        angleSpaceList = angleSpaceList.OrderBy(x => x.space).ToList();
                        foreach (AngleAndSpaceEntity anSpace in angleSpaceList)
                        {
                            hotdicDict2.Add(anSpace.connANdConn, anSpace.angle);
                        }
                    }

                }


                Dictionary<Connector, Connector> conNewPair = new Dictionary<Connector, Connector>();
                List<Element> pipeALLLIst = new List<Element>();
                List<Pipe> pipeALLNew = new List<Pipe>();
                // Pipes for both groups are created in one transaction. GetTheConnection runs on
                // the two ordered groups in turn, threading conNewPair through and collecting
                // created pipes and elements in pipeALLNew and pipeALLLIst. Its last argument is
                // true for coldicDict2 and false for hotdicDict2 without a door, and the reverse
                // with a door. connectionRouting then routes the combined pairs.
                using (Transaction transaction = new Transaction(Doc, "管道创建与连接"))
                {
                    transaction.Start();
                    if (tagDoor == true)
                    {
                        conNewPair = GetTheConnection(coldicDict2, pipeType, trap, conNewPair, wline, pipes, ref pipeALLNew, ref pipeALLLIst, out errMessage, false);
                        conNewPair = GetTheConnection(hotdicDict2, pipeType, trap, conNewPair, wline, pipes, ref pipeALLNew, ref pipeALLLIst, out errMessage, true);
                    }
                    else
                    {
                        conNewPair = GetTheConnection(coldicDict2, pipeType, trap, conNewPair, wline, pipes, ref pipeALLNew, ref pipeALLLIst, out errMessage, true);
                        conNewPair = GetTheConnection(hotdicDict2, pipeType, trap, conNewPair, wline, pipes, ref pipeALLNew, ref pipeALLLIst, out errMessage, false);
                    }

                    connectionRouting(conNewPair, pipeType, pipes, ref pipeALLNew, ref pipeALLLIst, trap, out errMessage, out userMessage);

                    List<Curve> curveList = new List<Curve>();

                    //最后核对重新连接管道
                    foreach (Pipe p in pipeALLNew)
                    {
                        // Pipes that IsValid rejects are left out of the crossing check.
                        bool isvalid = IsValid(p, Doc);
                        if (isvalid)
                        {
                            Line lineP = p.GetCurve().GetLine();
                            curveList.Add(lineP);
                        }
                    }

                    bool multTrap = false;
                    // Looks for any two new pipe lines that cross. A curve equal to the other
                    // within 0.01 is skipped, which excludes comparing a pipe with itself. An
                    // intersection at any of the four end points does not count, so pipes that
                    // meet end to end are not flagged.
                    foreach (Curve c in curveList)
                    {
                        foreach (Curve c2 in curveList)
                        {
                            if (c.IsEqual(c2, 0.01))
                            {
                                continue;
                            }
                            if (c.IsIntersect(c2))
                            {
                                XYZ p1 = c.GetEndPoint(0);
                                XYZ p2 = c.GetEndPoint(1);
                                XYZ p3 = c2.GetEndPoint(0);
                                XYZ p4 = c2.GetEndPoint(1);
                                XYZ interPo = c.GetLine().GetInterPoint(c2.GetLine(), false);
                                if (interPo.IsEqual(p1, 0.001) || interPo.IsEqual(p2, 0.001) || interPo.IsEqual(p3, 0.001) || interPo.IsEqual(p4, 0.001))
                                {
                                    continue;
                                }
                                multTrap = true;
                                break;

                            }
                        }
                        if (multTrap == false)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                   
                    // A crossing triggers a retry only while shu is below 1, and each retry
                    // increments it. The retry deletes every created pipe and element, flips
                    // tagRo2, clears LookFordec, commits the deletion and restores the pair
                    // dictionaries. The branch taken next then depends only on tagRo2; the fixture
                    // order is kept.
                    if (shu < 1)
                    {
                        if (multTrap)
                        {
                            shu++;
                            foreach (Pipe p in pipeALLNew)
                            {
                                bool validPipe = p.IsValid(Doc);
                                if (validPipe)
                                {
                                    if (p != null && p.Id != null)
                                    {
                                        Doc.Delete(p.Id);
                                    }
                                }
                            }


                            foreach (Element ele2 in pipeALLLIst)
                            {
                                bool validEle = ele2.IsValid(Doc);
                                if (validEle)
                                {
                                    if (ele2 != null && ele2.Id != null)
                                    {
                                        Doc.Delete(ele2.Id);
                                    }
                                }
                            }
                            

    
                            if (tagRo2 == false)
                            {
                                tagRo2 = true;
                                
                            }
                            else
                            {                               
                                tagRo2 = false;
                            }

                            LookFordec = false;
                            transaction.Commit();

                            trapConDi.Clear();
                            trapConDi = dicturoo;

                            trapConDiSorted.Clear();
                            trapConDiSorted = dicturoo2;

                            continue;
                        }

                    }

                    // Reached when no crossing was found or no retry is allowed; the created pipes
                    // are kept as they are.
                    transaction.Commit();
                }

                break;
            }

            // Main pipes go down to the height of the first existing pipe, the Z of the point
            // GetEvaluate returns for its curve, and take its reference level ("参照标高"). pipes must
            // not be empty.
            double mainPipeZ = pipes.First().GetCurve().GetEvaluate().Z;
            ElementId refLevelId = pipes.First().GetParameter("参照标高").AsElementId();
            using (Transaction transaction = new Transaction(Doc, "创建主管"))
            {
                transaction.Start();
                List<Connector> mainPipeConnectors = new List<Connector>();
                // For every main inlet, a pipe runs straight from the inlet connector to the same
                // XY at that height, and the new pipe's connector at the lower end is kept. This
                // phase is committed before the branches are built on it.
                foreach (Connector mainConn in con2Dic)
                {
                    XYZ mainEnd = new XYZ(mainConn.Origin.X, mainConn.Origin.Y, mainPipeZ);
                    Pipe mainPipe = Pipe.Create(Doc, pipeType.Id, refLevelId, mainConn, mainEnd);
                    foreach (Connector pipeConn in mainPipe.ConnectorManager.Connectors)
                    {
                        if (pipeConn.Origin.IsEqual(mainEnd, 0.001))
                        {
                            mainPipeConnectors.Add(pipeConn);
                            break;
                        }
                    }
                }
                transaction.Commit();
                transaction.Start();
                foreach (Connector mainConn in mainPipeConnectors)
                {
                    // Each lower connector joins the first existing pipe whose last connector has
                    // the same system type; the break stops after that one pipe.
                    foreach (Pipe existPipe in pipes)
                    {
                        List<Connector> existConns = existPipe.ConnectorManager.Connectors.Cast<Connector>().ToList();
                        if (mainConn.PipeSystemType == existConns.Last().PipeSystemType)
                        {
                            Line existLine = existPipe.GetCurve().GetLine();
                            XYZ existStart = existLine.GetEndPoint(0);
                            XYZ existEnd = existLine.GetEndPoint(1);
                            existLine.MakeUnbound();
                            XYZ connPoint = new XYZ(mainConn.Origin.X, mainConn.Origin.Y, mainPipeZ);
                            // The connector's position is projected onto the existing pipe's
                            // unbounded line. The existing pipe's nearer end is moved to that
                            // point, and a branch pipe with two elbows joins them. Example: for an
                            // existing pipe from (0,0) to (10,0) and a connector at (3,2), the
                            // projection is (3,0); since 3 < 7, the start moves to (3,0) and the
                            // branch runs from (3,2) to (3,0).
                            XYZ projPoint = existLine.Project(connPoint).XYZPoint;
                            if (projPoint != null)
                            {
                                double toStart = existStart.DistanceTo(projPoint);
                                double toEnd = existEnd.DistanceTo(projPoint);
                                // The move is skipped only when the projected point lies at zero
                                // distance from both ends.
                                if (toStart != 0 || toEnd != 0)
                                {
                                    if (toStart < toEnd)
                                    {
                                        WaterPipe.MovePipeCon(existPipe, existStart, projPoint);
                                    }
                                    else
                                    {
                                        WaterPipe.MovePipeCon(existPipe, existEnd, projPoint);
                                    }
                                }
                                // The first elbow joins the new branch to the vertical pipe that
                                // owns the lower connector, and the second joins it to the
                                // existing pipe.
                                Pipe branchPipe = Pipe.Create(Doc, pipeType.Id, refLevelId, mainConn, projPoint);
                                MEPCurveLinkUtils.NewElbowFitting(Doc, mainConn.Owner as Pipe, branchPipe, false);
                                MEPCurveLinkUtils.NewElbowFitting(Doc, existPipe, branchPipe, false);
                            }
                            break;
                        }
                    }
                }
                transaction.Commit();
            }
        }
    }
}
