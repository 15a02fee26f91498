/*
 * Finds rainwater pipes whose point from GetEvaluate lies inside a balcony room on the
 * zero-elevation level. It then derives a rectangle from the active plan's exterior-wall outline.
 * For each such pipe, it draws a short pipe from the lower end of the riser toward the nearest
 * side of that rectangle and joins the two with an elbow. DoWork runs RainwaterOutOfMethod, logs
 * and shows the internal-error text, then shows the user text. The rectangle comes from a
 * temporary room built inside a TransactionGroup that is rolled back. The pipes and elbows are
 * then created in one committed transaction per pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    /// <summary>
    /// Manual mode lets the command open, commit and roll back its own Transaction and
    /// TransactionGroup objects, which the temporary-room pass below relies on.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
   public class RainwaterOutOfMonomer : YjBaseCommand
   {
       //方法执行入口
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DebugLog debugLog = new DebugLog("雨水立管出单体",SoftWareType.Revit);
            StringBuilder catchMessage = new StringBuilder();
            StringBuilder userMessage = new StringBuilder();
            
            StringBuilder catchMessageInMethod; //存储执行方法的处理不当信息
            StringBuilder userMessageInMethod;  //存储执行方法的提示用户错误信息
            // The method assigns both builders before any of its early returns, so the Length
            // checks below never see an unassigned builder.
            RainwaterOutOfMethod(out catchMessageInMethod,out userMessageInMethod);
            if (catchMessageInMethod.Length > 0)
            {
                catchMessage.AddLine(catchMessageInMethod);
            }

            if (userMessageInMethod.Length > 0)
            {
                userMessage.AddLine(userMessageInMethod);
            }

            // Internal errors are written to the debug log and shown first. User messages follow
            // in a separate dialog, so one run can show both.
            if (catchMessage.Length>0)
            {
                debugLog.Debug(catchMessage.ToString());
                JtTaskDialog.Show(TaskDialog,catchMessage.ToString());
            }
         
            if (userMessage.Length>0)
            {
                                
               JtTaskDialog.Show(TaskDialog, userMessage.ToString());   //这个userMessage应该从执行方法返回
                }
            // Succeeded is returned on every path, including early exits; problems reach the user
            // only through the dialogs.
            return Result.Succeeded;
        }

        /// <summary>
        /// Fills two builders: catchMessage for caught internal errors and userMessage for
        /// conditions the user must fix. An early return leaves only the message added just before
        /// it.
        /// </summary>
        public void RainwaterOutOfMethod(out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The match is a substring test on the system type's value string, so any system type
            // whose name contains "雨水" is included.
            List<Pipe> curDrainPipes = new FilteredElementCollector(Doc).OfClass(typeof(Pipe)).Cast<Pipe>().Where(x=>x.LookupParameter("系统类型").AsValueString().Contains("雨水")).ToList();
            //获取雨水管并过滤，如果模型中不存在雨水管，提示用户且程序结束
            if (curDrainPipes == null || curDrainPipes.Count == 0)
            {
                userMessage.AddLine("该模型中不存在雨水管道");
                return;
            }
            // Only pipes added here get a new pipe and elbow at the end of the method.
            List<Pipe> validPipes=new List<Pipe>();  //存储符合要求的雨水管
            //获取0m平面图视图
            Level level0 = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level))
                .Cast<Level>().Where(x => x.Elevation == 0).FirstOrDefault();
            // The level is chosen by exact equality of Elevation with 0, and FirstOrDefault takes
            // the first such level if there are several.
            ViewPlan view0M = level0.GetViewPlan(Doc, null, "给排水建模平面");
            //收集阳台房间
            List<Room> balconyRooms = Doc.GetRooms(view0M).Where(x =>x.IsBalcony()).ToList();
            foreach (var curDrainPipe in curDrainPipes)  //遍历雨水管
            {
                XYZ point = curDrainPipe.GetCurve().GetEvaluate(); //获取雨水管的中点

                bool include = false;
               foreach (var balconyRoom in balconyRooms)
                {
                    List<Curve> curves = balconyRoom.GetCurve().MergeCollection();
                    // Moving the balcony outline to the pipe point's height puts both at the same
                    // Z before the IsInPolygon test.
                    curves.SetCurvesZ(point.Z);//将阳台线设置为中点的z轴
                    if (point.IsInPolygon(curves))
                    {
                        // The first balcony that contains the point ends the search, so a pipe is
                        // added at most once even if balconies overlap.
                        include = true;
                        break;
                    }
                 }

                if (include)
                {
                    validPipes.Add(curDrainPipe);
                }
             }

            //对找到的标高1视图创建一个墙轮廓

            ViewPlan viewPlan = Doc.ActiveView as ViewPlan;
            // This check runs after the balcony pass, so the balcony filtering is done even when
            // the command is then stopped.
            if (viewPlan == null)
            {
                userMessage.AddLine("请在平面视图中运行该命令");
                return;
            }
            List<Curve> curvesWall = new List<Curve>();

            Dictionary<Curve, ElementId> curveAndOutWall = null;
            try
            {
              curveAndOutWall = Doc.GetCurvesAndOutWallId(viewPlan);
            }
            catch (Exception e)
            {
                e.ShowExceptionMessage();
                return;
            }
            List<Wall> wallTests=new List<Wall>();
            // If GetCurvesAndOutWallId throws, the exception is only shown and the method returns.
            foreach (KeyValuePair<Curve, ElementId> pair in curveAndOutWall)
            {
                wallTests.Add(Doc.GetElement(pair.Value) as Wall);
                // The dictionary keys, which are the outline curves, become the closed outline
                // used for the seed-point search and the temporary room.
                curvesWall.Add(pair.Key);
            }
            //将获得的墙轮廓进行闭合，获得一个封闭的房间轮廓
            curvesWall.ClosedArea();
            curvesWall.HandleCurves();
            
            //3：沿着切线方向画射线，找出交点 以此进一步将封闭闭合轮廓进行划分
            XYZ lineIntersect = null;
            //循环墙轮廓线
            foreach (Curve curveSub in curvesWall)
            {
                //声明一条线接收墙轮廓中的段落用来执行相交运算
                Line lineSourceCurve = Line.CreateBound(curveSub.GetEndPoint(0), curveSub.GetEndPoint(1));
                foreach (var curveInCurveArray in curvesWall)
                {
                    // The point is the start of curveSub. Any outline curve whose tessellated
                    // points contain it takes part, including curveSub itself.
                    XYZ point = curveSub.GetEndPoint(0);
                    if (curveInCurveArray.Tessellate().ToList().IsContains(point))
                    {
                        //找到参与得到交点的线
                        Line lineBtween = Line.CreateBound(curveInCurveArray.GetEndPoint(0), curveInCurveArray.GetEndPoint(1));
                        //将两条线中共有的点提取出来
                        XYZ lineIntersectTemp = JtLine.UniteInsterLine(ref lineSourceCurve, ref lineBtween);
                        //得到向量
                        XYZ direction = lineSourceCurve.GetVectorByLines(lineBtween);
                        //沿着法线方向生成一条线 再判断是否在房间的线中
                        XYZ normalPoint = lineIntersectTemp.GetExtendPoint(direction, 1);

                        //判断点是否在房间中 
                        if (normalPoint.IsInPolygon(curvesWall))
                        {
                            // The first candidate point found inside the outline ends both loops.
                            // That point later seeds the temporary room.
                            lineIntersect = normalPoint;
                        }
                    }

                    if (lineIntersect != null)
                    {
                        break;
                    }
                }

                if (lineIntersect != null)
                {
                    break;
                }
            }

            //沿着墙体方向延长交点生成两点 这里采用绘制线-墙体生成房间边界-生成房间-获取边界-绘制线-删除”房间“防止冲突

            //创建一个线集合
            List<Curve> tempCurves = new List<Curve>();
            // Revit's internal length unit is feet, so the copy is placed 9000 feet along +X, away
            // from the model. vectorBack later moves the result back by the same distance.
            XYZ vectorCallWall = XYZ.BasisX;
            double meter = 9000;
            //运算完毕后,将剩余的两根长线删除并返回外墙峰轮廓
            using (TransactionGroup tg = new TransactionGroup(Doc, "TransactionGroup"))
            {
                tg.Start();
                XYZ point0;
                XYZ point1;
                //生成一个边界线实体
                ModelCurveArray modelCurve;
                //沿x方向平移墙轮廓，同时由于墙轮廓已经闭合为一个房间 生成房间的平面
                using (Transaction trans = new Transaction(Doc, "Transaction"))
                {
                    trans.Start();
             
                    trans.HandleError();
                    CurveArray curveArray=new CurveArray();
                    foreach (var sub in curvesWall)
                    {
                        // Each outline segment is copied and shifted along X, so the new room
                        // boundary lines form the same closed shape at the offset position.
                        Line line = Line.CreateBound(sub.GetEndPoint(0).GetExtendPoint(vectorCallWall, meter), sub.GetEndPoint(1).GetExtendPoint(vectorCallWall, meter));
                        curveArray.Append(line);
                    }

                    modelCurve = Doc.Create.NewRoomBoundaryLines(viewPlan.SketchPlane,curveArray,viewPlan);
                    trans.Commit();
                }
                //这个交点是个变量

                lineIntersect = lineIntersect.GetExtendPoint(vectorCallWall, meter);
                //沿着x方向去切
                UV point = new UV(lineIntersect.X, lineIntersect.Y);
                Room room = null;
                using (Transaction trans = new Transaction(Doc, "Transaction"))
                {
                    trans.Start();
                  
                    trans.HandleError();
                    room = Doc.Create.NewRoom(viewPlan.GenLevel,  point);

                    trans.Commit();
                }
                // The room's bounding box supplies its extent. Its Min and Max corners are stored
                // in tempCurves as a diagonal line before the group is rolled back.
                BoundingBoxXYZ boundingCurves = room.get_BoundingBox(Doc.ActiveView);

                point0 = boundingCurves.Min;
                point1 = boundingCurves.Max;
                point0 = point0.UniteZ();
                point1 = point1.UniteZ();
               
                tempCurves.Add(Line.CreateBound(point0,point1));
                //将事物直接回滚 这里是文档的回滚
                tg.RollBack();
            }
            // curvesWall is reused to hold the diagonal after it has been shifted back into model
            // position.
            curvesWall.Clear();
            //4：通过线找出与线相交的墙体面，确定墙体管井位置
            XYZ vectorBack = XYZ.BasisX.Negate();
            foreach (Curve curveTemp in tempCurves)
            {
                //生成新的线
                Line lineTemp = Line.CreateBound(curveTemp.GetEndPoint(0).GetExtendPoint(vectorBack, meter), curveTemp.GetEndPoint(1).GetExtendPoint(vectorBack, meter));
                curvesWall.Add(lineTemp);
            }

            // The diagonal's ends are opposite corners of an axis-aligned rectangle. For example,
            // with ends (0,0) and (10,5), the four sides run (0,0)→(0,5)→(10,5)→(10,0)→(0,0), all
            // at point1X.Z.
            XYZ point0X = curvesWall.First().GetEndPoint(0);
            XYZ point1X = curvesWall.First().GetEndPoint(1);

            List<Curve> curvesSubSplit =new List<Curve>();
           curvesSubSplit.Add(Line.CreateBound(point0X, new XYZ(point0X.X, point1X.Y, point1X.Z)));
           curvesSubSplit.Add(Line.CreateBound(new XYZ(point0X.X, point1X.Y, point1X.Z), point1X));
           curvesSubSplit.Add(Line.CreateBound(point1X, new XYZ(point1X.X, point0X.Y, point1X.Z)));
           curvesSubSplit.Add(Line.CreateBound(new XYZ(point1X.X,point0X.Y,point1X.Z), point0X));


         
            //P点，也主要是Z的值，应该是雨水管的第一个点的Z值和最后一个点的Z值，而不应该是中点的Z值
            //定义一个ElementType来获取伸缩套等构建
            if (validPipes.Count == 0)
            {
                // This test comes after the temporary-room pass, so that pass runs even when no
                // balcony pipe exists.
                userMessage.AddLine("阳台内不存在雨水管道");
                return;
            }
            // Every new pipe uses the pipe type of the first valid pipe and the system type of the
            // last.
            ElementId curveTypeId = validPipes.First().GetMEPCurveType(Doc).Id;
            ElementId systemTypeID = validPipes.Last().GetMepSystemType(Doc).Id;
            foreach (Pipe curDrainPipe in validPipes)
            {
                XYZ centerPointP=null;
                Line centerPLine = curDrainPipe.GetCurve().GetLine();
                XYZ pStart = centerPLine.GetEndPoint(0);
                XYZ pEnd = centerPLine.GetEndPoint(1);
                // The lower end of the riser is the start of the horizontal pipe. If both ends
                // have the same Z, centerPointP stays null and the pipe is skipped.
                if (pStart.Z < pEnd.Z)
                {
                    centerPointP = pStart;
                }
                else if(pStart.Z>pEnd.Z)
                {
                    centerPointP = pEnd;
                }

                if (centerPointP == null)
                {
                    continue;
                }
                //将线的高度统一

                curvesSubSplit.SetCurvesZ(centerPointP.Z);

                // 计算 P 点到 每一条墙体线的 切线距离，找出距离最近的那一条线
                Line nearLine = centerPointP.GetNearLine(curvesSubSplit.GetLinesByCurves());
                //得到交点
                XYZ intersectPoint = centerPointP.GetProject(nearLine);

                //定义一个线
                Line line=null;
                //沿着换算后的线将管道与弯头插入建模
                if (centerPointP.IsInPolygon(curvesSubSplit))
                {
                    // When P is inside the rectangle, the pipe runs from P to intersectPoint, the
                    // point GetProject returns on nearLine. Extend with 500 mm and index 1 is then
                    // applied to that line.
                    line = Line.CreateBound(centerPointP, intersectPoint);
                    line = line.Extend(JtUnitConversion.MmToFoot(500), 1);
                }
                else
                {
                    // When P is outside, the direction points from intersectPoint toward P, away
                    // from the rectangle. The pipe starts 600 mm beyond P along that direction and
                    // runs back to P, then Extend adds 500 mm at index 1.
                    line=Line.CreateBound(intersectPoint, centerPointP);
                    XYZ vector = line.Direction;
                    XYZ point = centerPointP + JtUnitConversion.MmToFoot(600) * vector;
                    line=Line.CreateBound(point, centerPointP);
                    line = line.Extend(JtUnitConversion.MmToFoot(500), 1);
                }
                
                using (Transaction tx = new Transaction(Doc, "创建管道与弯头"))
                {
                    tx.Start();
                    // The new pipe is placed on the active view's level rather than on the
                    // original pipe's level.
                    Level level = Doc.ActiveView.GenLevel;
                    //获取原始管的直径
                    double dim = curDrainPipe.GetParameter("直径").AsDouble() * 304.8;
                    //创建管
                    Pipe pipes= Pipe.Create(Doc,systemTypeID,
                        curveTypeId,
                        level.Id,
                        line.GetEndPoint(0),
                        line.GetEndPoint(1));
                    //修改管的尺寸同时让坡降为0
                    pipes.UpdateMepCurveDiameter(UnitConversion.ToFoot( dim));
                    //创建弯头用来连接管和原始弯头
                    StringBuilder catchMessageInMethod;
                    StringBuilder userMessageInMethod;
                  // The elbow joins the original riser to the new pipe. Its message builders are
                  // merged into the method's own builders, and the transaction is committed
                  // whatever they contain.
                  FamilyInstance elbow=  WaterPipe.CreateElbowInstance(Doc, curDrainPipe, pipes,out catchMessageInMethod,out userMessageInMethod);
                    if (catchMessageInMethod.Length>0)
                    {
                        catchMessage.AddLine(catchMessageInMethod);
                    }
                    if (userMessageInMethod.Length>0)
                    {
                        userMessage.AddLine(userMessageInMethod);
                    }
                    tx.Commit();
                }
            }
            
        }
    }
}
