/*
 * Builds horizontal sewage pipe runs at a set height along the wall-bound segments of a room, then
 * joins them to an existing main drain pipe with elbows, bridging pipes or a vertical tee.
 * CreatingPipeFittings first counts how many segment end points meet the main pipe's start point,
 * which chooses between an ordinary join and a vertical tee join. It then creates one 100 mm pipe
 * per segment in a single transaction. The first run (myPipe) and the second run (mySecondPipe),
 * when present, are joined to the main pipe and to each other in later transactions. Problem text
 * from the fitting calls is split between catchMessage and userMessage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Sewage;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using Application = Autodesk.Revit.ApplicationServices.Application;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using Connector = Autodesk.Revit.DB.Connector;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class CreateHorizontalSewagePipeCmd : YjBaseCommand
    {
        /// <summary>
        /// 修改房间范围或者选择对应的房间之后创建
        /// </summary>
        public void CreatingPipeFittings(List<WallAndCurveClass> wallAndCurveClassList,double zValue, Level level, Room room, ElementId pipeTypeId, ElementId pipeSysTypeId, out StringBuilder catchMessage, out StringBuilder userMessage, Pipe pipe = null)
        {
            // Both outputs are created before any work, so callers can read them once the method
            // returns, even when nothing was built.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            //记录是否是穿越单元的

            bool isElevation = false;
            // The main drain pipe's start point p1 is the reference that every segment is compared
            // against. Pipe must be supplied despite its optional default, since its curve is read
            // here.
            Line cureLine = pipe.GetCurve().GetLine();
            XYZ p1 = cureLine.GetEndPoint(0);

            // Counts segments whose end point lies within 0.1 feet of p1 (about 30 mm in Revit's
            // internal units). One match means an ordinary join. Two matches mean two segments
            // meet at the main pipe, which selects the vertical tee path.
            int i = 0;
            foreach (var wallAndCurveClass in wallAndCurveClassList)
            {
                var endPoint = wallAndCurveClass.line.GetEndPoint(1);
                if (p1.IsEqual(endPoint,0.1))
                {
                    i++;
                }
            }
            if (i == 1)
            {
                isElevation = false;
            }
            else if(i == 2)
            {
                isElevation = true;
            }
            else
            {
                // Any count other than one or two is only recorded here. Creation continues with
                // isElevation left false.
                catchMessage.AddLine("主管所在的请检查房间，存在问题" + pipe?.Id);
            }

            Pipe myPipe = null;
            Pipe mySecondPipe = null;
            Pipe mySecondPipe2 = null;
            // Revit only allows model changes inside an open transaction. All segment pipes are
            // committed together here, before any fittings are attempted, so a later failing step
            // does not remove them.
            using (Transaction transaction = new Transaction(Doc, "创建主横管"))
            {
                transaction.Start();

                foreach (WallAndCurveClass wallAndCurveClass in wallAndCurveClassList)
                {
                    Line line = wallAndCurveClass.line;
                    XYZ startPoint = line.GetEndPoint(0);
                    XYZ endPoint = line.GetEndPoint(1);

                    // Both ends go through UniteZ with level.Elevation + zValue, the common height
                    // for every new run, so the pipes lie flat whatever the segment's original Z.
                    startPoint = startPoint.UniteZ(level.Elevation + zValue);
                    endPoint = endPoint.UniteZ(level.Elevation + zValue);

                    // Which variable keeps each new pipe depends on the segment count. With one
                    // segment it is myPipe. With two, the first segment always matches its own
                    // wall and becomes myPipe; the second also becomes myPipe if it shares that
                    // wall, otherwise mySecondPipe. With three or more, every pipe falls to the
                    // else branch, so mySecondPipe ends as the last one and myPipe stays null.
                    // Each pipe gets a 100 mm diameter, converted to feet.
                    if (wallAndCurveClassList.Count == 1)
                    {
                        myPipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, level.Id, startPoint, endPoint);
                        myPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(JtUnitConversion.MmToFoot(100));
                    }
                    else if (wallAndCurveClassList.Count == 2 && wallAndCurveClass.wall.Id == wallAndCurveClassList.First().wall.Id)
                    {
                        myPipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, level.Id, startPoint, endPoint);
                        myPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(JtUnitConversion.MmToFoot(100));
                    }
                    else
                    {
                        mySecondPipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, level.Id, startPoint, endPoint);
                        mySecondPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(JtUnitConversion.MmToFoot(100));
                    }
                }


                transaction.Commit();
            }
            // Joining to the main pipe needs myPipe. When it is null, for example with three or
            // more segments, this whole step is skipped.
            if (myPipe != null&& myPipe.Id!=null)
            {
                //创建三通
                if (!isElevation)
                {
                    using (Transaction transaction = new Transaction(Doc, "创建连接得三通和弯头"))
                    {
                        transaction.Start();
                        // The first run's far end is tested against cureLine, the main pipe's
                        // line.
                        Line myMainPipeLine = myPipe.GetCurve().GetLine();
                        XYZ myMainPipeEndPoint = myMainPipeLine.GetEndPoint(1);
                        // No bridge is needed when the main run's end point already lies on the
                        // main drain pipe's line or within 20 mm of it; otherwise a connecting pipe
                        // is drawn to the main pipe's start point.
                        if (myMainPipeEndPoint.IsInLine(cureLine, false) || cureLine.Distance(myMainPipeEndPoint) < JtUnitConversion.MmToFoot(20))
                        {

                        }
                        else
                        {
                            // temPointXyz is the main pipe's start point, the same point as p1.
                            XYZ temPointXyz = pipe.GetCurve().GetEndPoint(0);
                            XYZ xyz = myPipe.GetCurve().GetEndPoint(1);
                            // With a 0.001 ft tolerance (about 0.3 mm), a coincident end point is
                            // handed to ElowOrMerge instead of drawing a connector.
                            if (xyz.IsEqual(temPointXyz,0.001))
                            {
                                pipe.ElowOrMerge(myPipe);
                            }
                            else
                            {
                                // Otherwise a 100 mm connector pipe runs from the first run's far
                                // end to the main pipe's start. Elbows are then placed on it, one
                                // against myPipe and one against mySecondPipe.
                                Pipe tempPipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, level.Id, myMainPipeEndPoint,  temPointXyz);
                                tempPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(JtUnitConversion.MmToFoot(100));
                                StringBuilder val1;
                                StringBuilder val2;
                                // Each CreateElbowInstance call returns two builders. Non-empty
                                // text from the first goes to catchMessage and from the second to
                                // userMessage, and every fitting call in this method uses the same
                                // split.
                                WaterPipe.CreateElbowInstance(Doc, myPipe, tempPipe, out val1, out val2);
                                if (val1.Length > 0)
                                {
                                    catchMessage.AddLine(val1);
                                }
                                if (val2.Length > 0)
                                {
                                    userMessage.AddLine(val2);
                                }
                                StringBuilder val3;
                                StringBuilder val4;
                                WaterPipe.CreateElbowInstance(Doc, mySecondPipe, tempPipe, out val3, out val4);
                                if (val3.Length > 0)
                                {
                                    catchMessage.AddLine(val3);
                                }
                                if (val4.Length > 0)
                                {
                                    userMessage.AddLine(val4);
                                }
                            }
                        }

                        transaction.Commit();
                    }
                }
                else
                {
                    // The vertical tee is only attempted when the room's level lies below 400 mm
                    // elevation. Otherwise nothing joins the first run to the main pipe on this
                    // path.
                    if (room.Level.Elevation < JtUnitConversion.MmToFoot(400))
                    {
                        XYZ startPoint = myPipe.GetCurve().GetEndPoint(1);
                        // The tee starts at the first run's far end and receives that run's value
                        // of the parameter named "偏移", read in internal units by AsDouble.
                        double myOffset = myPipe.GetParameter("偏移").AsDouble();
                        StringBuilder val1;
                        StringBuilder val2;
                        VerticalTeeConnection(myPipe, mySecondPipe, mySecondPipe2, startPoint, level, myOffset, out val1, out val2);

                        if (val1.Length > 0)
                        {
                            catchMessage.AddLine(val1);
                        }
                        if (val2.Length > 0)
                        {
                            userMessage.AddLine(val2);
                        }
                    }
                }
            }

            // Runs only when both runs exist, which needs exactly two segments on different walls.
            // It links the two runs to each other with a bridge pipe and two elbows.
            if ((myPipe != null && mySecondPipe != null) && (myPipe.Id != null && mySecondPipe.Id != null))
            {
                //创建横管和主水平管的连接的90度的弯头
                Line firstPipeLine = myPipe.GetCurve().GetLine();

                XYZ myMainPipeEndPoint = firstPipeLine.GetEndPoint(0);
                XYZ myMainPipeEndPointReal = firstPipeLine.GetEndPoint(1);

                //获取第二条管线
                Line seconfdPipe = mySecondPipe.GetCurve().GetLine();

                XYZ mySecondPipeEndPoint = seconfdPipe.GetEndPoint(0);
                XYZ mySecondPipeEndPointRealXyz = seconfdPipe.GetEndPoint(1);

                // mainPipeXyz first takes a point evaluated on the main pipe's line. Only its Z is
                // then kept, combined by UniteZ with the second run's far end.
                XYZ mainPipeXyz = pipe.GetCurve().GetLine().GetEvaluate();
                mainPipeXyz = mySecondPipeEndPointRealXyz.UniteZ(mainPipeXyz.Z);

                // If the two runs already end at the same point, within 0.001 ft, no bridge is
                // needed.
                if (!myMainPipeEndPointReal.IsEqual(mySecondPipeEndPointRealXyz, 0.001))
                {
                    //获取连接件
                    Connector myConnectorPointXyzMy = null;
                    Connector myConnectorPointXyzTemp = null;
                    // The connector at each run's far end is found by comparing connector origins
                    // with that end point. If both are already connected, earlier joins have
                    // closed the gap and nothing more is built.
                    foreach (Connector tempConnector in myPipe.ConnectorManager.Connectors)
                    {
                        if (tempConnector.Origin.IsEqual(myMainPipeEndPointReal, 0.001))
                        {
                            myConnectorPointXyzMy = tempConnector;
                            break;
                        }
                    }
                    foreach (Connector tempConnector in mySecondPipe.ConnectorManager.Connectors)
                    {
                        if (tempConnector.Origin.IsEqual(mySecondPipeEndPointRealXyz, 0.001))
                        {
                            myConnectorPointXyzTemp = tempConnector;
                            break;
                        }
                    }
                    if (myConnectorPointXyzMy.IsConnected&&myConnectorPointXyzTemp.IsConnected)
                    {

                    }
                    else
                    {
                        XYZ bridgeEnd = null;
                        XYZ bridgeStart = null;
                        // The bridge direction depends on which run reaches the main pipe point.
                        // If myPipe's far end equals mainPipeXyz, the bridge goes from the second
                        // run's far end to myPipe's start; otherwise it goes from myPipe's start
                        // to the second run's far end.
                        if (myMainPipeEndPointReal.IsEqual(mainPipeXyz, 0.001))
                        {
                            bridgeEnd = myMainPipeEndPoint;
                            bridgeStart = mySecondPipeEndPointRealXyz;
                        }
                        else
                        {
                            bridgeEnd = mySecondPipeEndPointRealXyz;
                            bridgeStart = myMainPipeEndPoint;
                        }
                        using (Transaction transaction = new Transaction(Doc, "创建"))
                        {
                            transaction.Start();
                            // The bridge is a 100 mm pipe like the runs. It is created and fitted
                            // in its own transaction, so the runs committed earlier stay even if
                            // this part fails.
                            Pipe bridgePipe = Pipe.Create(Doc, pipeSysTypeId, pipeTypeId, level.Id, bridgeStart, bridgeEnd);
                            bridgePipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(JtUnitConversion.MmToFoot(100));

                            StringBuilder val1;
                            StringBuilder val2;
                            // Elbows are placed at both ends of the bridge, one against myPipe and
                            // one against mySecondPipe.
                            WaterPipe.CreateElbowInstance(Doc, bridgePipe, myPipe, out val1, out val2);
                            if (val1.Length > 0)
                            {
                                catchMessage.AddLine(val1);
                            }
                            if (val2.Length > 0)
                            {
                                userMessage.AddLine(val2);
                            }
                            StringBuilder val3;
                            StringBuilder val4;
                            WaterPipe.CreateElbowInstance(Doc, mySecondPipe, bridgePipe, out val3, out val4);
                            if (val3.Length > 0)
                            {
                                catchMessage.AddLine(val3);
                            }
                            if (val4.Length > 0)
                            {
                                userMessage.AddLine(val4);
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
        }

    }
}
