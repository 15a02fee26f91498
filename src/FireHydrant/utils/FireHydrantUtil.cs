/*
 * Finds a stair landing inside a room and returns its outline, places family instances, and reads
 * their helper lines for fire hydrant layout in Revit. AccessPlatform and HalfSpaceCurves follow
 * the same path. Each picks the first stair whose run falls inside the room boundary and collects
 * the run paths. It then chooses a landing lookup depending on whether any two paths intersect.
 * Finally it takes the first landing's footprint, passes it through SplitRectangle.HandleCurves
 * and sets it to the requested Z. IsAccordWith tests such curves against lines of an instance, for
 * example those returned by GetFamilySymbolSideLineByLineStyleName. The CreateInstance overloads
 * use SubTransactions, so they need a Transaction already open on Doc, while
 * GetFamilySymbolSideLineByLineStyleName opens and rolls back its own TransactionGroup.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Entity.StairsEntity;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.ExcelTableSet.ExcelEntity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Toilet;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
    public static partial class FireHydrantUtil
    {
        #region 火灾点座标取出

        /// <summary>
        /// Returns the outline of one landing of the stair standing in the room, at height Z.
        /// Messages from the rest-platform lookup are returned in userMessage and catchMessage.
        /// Only stairs based on the active view's level are searched, so the active view must have
        /// a level.
        /// </summary>
        public static List<Curve> AccessPlatform(Room room, Document Doc, double Z,out StringBuilder userMessage,out StringBuilder catchMessage)
        {
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();
            List<Curve> wallCurves = new List<Curve>();
            Dictionary<ElementId, Line> platformAndLine = new Dictionary<ElementId, Line>();
            var level = Doc.ActiveView.GenLevel;
            //获取所有存在楼梯的标高
            var allStairs = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Stairs)
                .OfClass(typeof(Stairs)).Cast<Stairs>().Where(x =>
                    x.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).AsElementId() == level.Id).ToList();
            // The room boundary is merged into one list, and the start Z of its first curve gives
            // the height used for the stair test points, so an empty boundary makes First() throw.
            var curves = JtElementId.MergeCollection(JtRoom.GetCurve(room));
            Stairs stair = null;
            // Stairs are tested in collector order, and the first stair wins if any of its runs
            // has a bounding-box centre, moved to the boundary height, inside the room. The flag b
            // carries the inner break out to the outer loop.
            foreach (var stairs in allStairs)
            {
                bool b = false;
                var stairsRunIds = stairs.GetStairsRuns().ToList();
                foreach (var stairsRunId in stairsRunIds)
                {
                    StairsRun stairsRun = Doc.GetElement(stairsRunId) as StairsRun;
                    var box = stairsRun.get_BoundingBox(Doc.ActiveView);
                    var point = JtXYZ.UniteZ(JtBoundingBoxXYZ.GetCenterPoint(box),
                      curves.First().GetEndPoint(0).Z);
                    if (JtXYZ.IsInPolygon(point, curves, false))
                    {
                        stair = stairs;
                        b = true;
                        break;
                    }
                }
                if (b)
                {
                    break;
                }
            }

            // When no stair matched, this block is skipped and platformAndLine stays empty.
            if(stair!=null)
            {
                List<StairsLineType> stairsLineTypes = new List<StairsLineType>()
                            {
                                StairsLineType.RunLeftFace, StairsLineType.RunPath, StairsLineType.RunRightFace, StairsLineType.LandingPath
                            };
                // The wall and lineError outputs of GetStairsRuns are not read here.
                var stairsRuns = ElectricStairs.GetStairsRuns(Doc, stair,out StringBuilder wall,out StringBuilder lineError);
                var secCurveLines = new List<Curve>();
                foreach (var stairsRun in stairsRuns)
                {
                    var pathCurves = stairsRun.GetStairsPath();
                    foreach (var curve in pathCurves)
                    {
                        secCurveLines.Add(curve);
                    }
                }
                // Every pair of path curves is tested once because j starts after i, so n curves
                // give n(n-1)/2 tests, for example 3 tests for 3 curves. The first intersecting
                // pair stops both loops and selects the GetRightAngleStairsLines branch below;
                // with no hit, GetStairsRestPlatform is used.
                bool pathsIntersect = false;
                for (int i = 0; i < secCurveLines.Count; i++)
                {
                    for (int j = i + 1; j < secCurveLines.Count; j++)
                    {
                        Line line1 = JtCurve.GetLine(secCurveLines[i]);
                        Line line2 = JtCurve.GetLine(secCurveLines[j]);
                        var intersection = JtLine.GetIntersectionPoint(line1, line2);
                        if (intersection != null)
                        {
                            pathsIntersect = true;
                            break;
                        }
                    }

                    if (pathsIntersect)
                    {
                        break;
                    }
                }
                if (pathsIntersect)
                {
                    var stairsLine = JtStairs.GetRightAngleStairsLines(stair, Doc, secCurveLines, stairsLineTypes);
                    // If several entries are of type LandingPath, the LandingAndLine of the last
                    // one is kept.
                    foreach (var line in stairsLine)
                    {
                        if (line.StairsLineType == StairsLineType.LandingPath)
                        {
                            platformAndLine = line.LandingAndLine;
                        }
                    }
                }
                else
                {
                    // Only this branch fills userMessage and catchMessage; the intersecting branch
                    // leaves both empty.
                    platformAndLine = ElectricStairs.GetStairsRestPlatform(Doc, stair, level, room,out StringBuilder catchString,out StringBuilder userString);
                    if (catchString.Length > 0)
                    {
                        catchMessage.AddLine(catchString);
                    }

                    if (userString.Length >0)
                    {
                        userMessage.AddLine(userString);
                    }
                }   
            }

            // Only the first key of platformAndLine is used, and it is cast to StairsLanding. With
            // an empty map First() throws InvalidOperationException, which this method does not
            // catch. A key that is not a landing leaves stairInlayer null.
            Element stairElement = Doc.GetElement(platformAndLine.First().Key);
            //获取平台
            var stairInlayer = stairElement as StairsLanding;
            var stairCpurves = (CurveLoop)stairInlayer.GetFootprintBoundary();
            foreach (Curve C in stairCpurves)
            {
                wallCurves.Add(C);
            }
            FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(wallCurves);
            WaterLine.SetCurvesZ(wallCurves, Z);
            return wallCurves;
        }


        #endregion

        #region 室内消火栓点座标取出

        /// <summary>
        /// Returns the footprint of one interlayer landing of the stair in the room for the given
        /// level, at height Z. Unlike AccessPlatform, all work runs inside try, so a failure adds
        /// the exception text to errorBuild. The method then returns the curves collected so far,
        /// usually an empty list.
        /// </summary>
        public static List<Curve> HalfSpaceCurves(Room room, Level level, Document Doc, double Z,out StringBuilder errorBuild)
        {
            List<Curve> wallCurves = new List<Curve>();
            errorBuild = new StringBuilder();
            try
            {


                var curves = JtElementId.MergeCollection(JtRoom.GetCurve(room));
                // The boundary is moved to Z before the polygon test, so it shares the height of
                // the test points built below.
                WaterLine.SetCurvesZ(curves, Z);

                // Stairs are chosen here by their top level, not their base level. When none end
                // at level, the search falls back to stairs ending at the level returned by
                // JtLevel.GetBottomLevel, which the lambda calls once per stair.
                var allStairs =
                    new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Stairs)
                        .OfClass(typeof(Stairs)).Cast<Stairs>()
                        .Where(x => x.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM).AsElementId().IntegerValue ==
                            level.Id.IntegerValue).ToList();

                if (allStairs.Count == 0)
                {
                    allStairs =
                        new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Stairs)
                            .OfClass(typeof(Stairs)).Cast<Stairs>()
                            .Where(x => x.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM)
                                            .AsElementId().IntegerValue ==
                                        JtLevel.GetBottomLevel(level, Doc).Id.IntegerValue)
                            .ToList();

                }

                Stairs stair = null;
                foreach (var stairs in allStairs)
                {
                    bool b = false;
                    var stairsRunIds = stairs.GetStairsRuns().ToList();
                    foreach (var stairsRunId in stairsRunIds)
                    {
                        StairsRun stairsRun = Doc.GetElement(stairsRunId) as StairsRun;
                        // The bounding box is taken in the plan view that JtElement.GetViewPlan
                        // returns for level. Its Min corner, and its Max corner dropped to Min's
                        // height, form a horizontal diagonal. The point JtCurve.GetEvaluate gives
                        // on that diagonal is set to Z and tested against the room. For example, a
                        // box from (0,0,0) to (4,2,3) gives the line (0,0,0)-(4,2,0).
                        var box = stairsRun.get_BoundingBox(JtElement.GetViewPlan(level, Doc));
                        var min = box.Min;
                        var max = new XYZ(box.Max.X, box.Max.Y, min.Z);
                        var line = Line.CreateBound(min, max);
                        var xyz = JtXYZ.UniteZ(JtCurve.GetEvaluate(line), Z);
                        if (JtXYZ.IsInPolygon(xyz, curves, false))
                        {
                            stair = stairs;
                            b = true;
                            break;
                        }
                    }
                    if (b)
                    {
                        break;
                    }
                }

                Dictionary<ElementId, Line> platformAndLine = new Dictionary<ElementId, Line>();
                List<StairsLineType> roomCurveNames =
                    new List<StairsLineType>()
                    {
                        StairsLineType.RunLeftFace, StairsLineType.RunPath,
                        StairsLineType.RunRightFace
                        , StairsLineType.LandingPath
                    };
                // If no stair matched, stair is still null when passed here, and any exception
                // that follows lands in the catch below.
                var stairsRuns = ElectricStairs.GetStairsRuns(Doc, stair,out StringBuilder wall,out StringBuilder lineError);
                var secCurveLines = new List<Curve>();
                foreach (var stairsRun in stairsRuns)
                {
                    var pathCurves = stairsRun.GetStairsPath();
                    foreach (var curve in pathCurves)
                    {
                        secCurveLines.Add(curve);
                    }
                }

            
                // As in AccessPlatform, one intersecting pair of paths selects
                // GetRightAngleStairsLines; otherwise the interlayer landing lookup is used.
                bool pathsIntersect = false;
                for (int i = 0; i < secCurveLines.Count; i++)
                {
                    for (int j = i + 1; j < secCurveLines.Count; j++)
                    {
                        Line line1 = JtCurve.GetLine(secCurveLines[i]);
                        Line line2 = JtCurve.GetLine(secCurveLines[j]);
                        var intersection = JtLine.GetIntersectionPoint(line1, line2);
                        if (intersection != null)
                        {
                            pathsIntersect = true;
                            break;
                        }
                    }

                    if (pathsIntersect)
                    {
                        break;
                    }
                }
                if (pathsIntersect)
                {
                    var stairsLine = JtStairs.GetRightAngleStairsLines(stair, Doc, secCurveLines, roomCurveNames);

                    foreach (var line in stairsLine)
                    {
                        if (line.StairsLineType == StairsLineType.LandingPath)
                        {
                            platformAndLine = line.LandingAndLine;
                        }
                    }
                }
                else
                {
                    // The catchString and sUserString messages from this lookup are discarded;
                    // errorBuild only receives exception text.
                    platformAndLine = ElectricStairs.GetStairsInterlayerPlatform(Doc, stair, level, room,out StringBuilder catchString,out StringBuilder sUserString);
                }
                // Only the first landing is used. An empty map, or a key that is not a landing,
                // raises an exception that the catch turns into an error message.
                var stairInlayer = Doc.GetElement(platformAndLine.First().Key) as StairsLanding;		
                var stairCpurves = (CurveLoop)stairInlayer.GetFootprintBoundary();

                foreach (Curve C in stairCpurves)
                {
                    wallCurves.Add(C);
                }

                FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(wallCurves);
                WaterLine.SetCurvesZ(wallCurves, Z);
            }
            catch (Exception e)
            {
                errorBuild.Append(e.ExceptionMessage());
            }
            return wallCurves;
        }

        #endregion

        #region 与环境有接触的墙之类的
        /// <summary>
        /// 是否有相交
        /// </summary>
        /// <param name="wallCurves"></param>
        /// <param name="instanceLines"></param>
        /// <param name="isAccordWith"></param>
        /// <param name="getWallLine"></param>
        public static void IsAccordWith(this List<Curve> wallCurves, List<Line> instanceLines, out bool isAccordWith,
            out Line getWallLine)
        {
            // Reports whether any instance line meets three conditions: it is parallel to a wall
            // curve, it lies within 0.1 of it, and one of its end points projects onto that wall
            // line. Both outputs start as false and null and stay so when nothing matches,
            // including for empty lists.
            isAccordWith = false;
            getWallLine = null;
            foreach (var curve in wallCurves)
            {
                Line wallLine = JtCurve.GetLine(curve);
                foreach (var line in instanceLines)
                {
                    if (JtLine.IsParallel(line, wallLine))//首先平行
                    {
                        //投影，判断投影的线段有没有垂直点在线上
                        XYZ endProject = JtXYZ.GetProject(line.GetEndPoint(0), wallLine);
                        XYZ startProject = JtXYZ.GetProject(line.GetEndPoint(1), wallLine);

                        if (JtLine.GetDistance(line, JtCurve.GetLine(wallLine)) < 0.1)
                        {
                            //判断是否在线
                            if (JtXYZ.IsInLine(endProject, wallLine, false)
                                || JtXYZ.IsInLine(startProject, wallLine, false))
                            {
                                getWallLine = wallLine;
                                isAccordWith = true;
                                // The break leaves only the inner loop, so later wall curves are
                                // still checked; when several match, getWallLine ends as the last
                                // matching wall curve.
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 器具创建
        /// <summary>
        /// Places familySymbol at placeXyz on level and raises it by 1100 mm. It then turns the
        /// instance about the vertical axis through placeXyz to face correctDire. Finally it shifts
        /// the instance by half its "图例宽度" value along correctDire, or against it when lightOrShade
        /// is true, and returns that width through width.
        /// </summary>
        public static FamilyInstance CreateInstance(Document Doc, XYZ placeXyz, Level level, XYZ correctDire,
            bool lightOrShade, FamilySymbol familySymbol, ref double width)
        {
            FamilyInstance createInstance = null;
            using (SubTransaction subTransaction = new SubTransaction(Doc))
            {
                subTransaction.Start();
                createInstance = Doc.Create.NewFamilyInstance(placeXyz, familySymbol, level,
                    Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                subTransaction.Commit();
            }
            using (SubTransaction subTransaction = new SubTransaction(Doc))
            {
                subTransaction.Start();
                WaterElement.SetEmentOffset(createInstance,
                    JtUnitConversion.MmToFoot(1100));
                var creInstDire = JtXYZ.GetNormal(createInstance.FacingOrientation);
                // A -1 result from JtXYZ.GetAngle means no rotation. The angle is converted by
                // AngleToRadian before RotateElement uses it.
                var angle = JtXYZ.GetAngle(creInstDire, correctDire);
                if (angle == -1)
                {
                    angle = 0;
                }
                var line = JtXYZ.GetAxisRotation(placeXyz, XYZ.BasisZ);
                ElementTransformUtils.RotateElement(Doc, createInstance.Id, line, JtUnitConversion.AngleToRadian(angle));
                // LookupParameter returns null when the family has no "图例宽度" parameter, which
                // makes AsDouble throw. The value is in Revit internal units.
                width = createInstance.LookupParameter("图例宽度").AsDouble();
                if (!lightOrShade)
                {
                    // The shift is width/2 times correctDire as given: a width of 2 ft moves the
                    // instance 1 ft when correctDire has unit length, and a longer vector scales
                    // the shift.
                    ElementTransformUtils.MoveElement(Doc, createInstance.Id,
                        correctDire * (width / 2));
                }
                else
                {
                    ElementTransformUtils.MoveElement(Doc, createInstance.Id,
                        correctDire.Negate() * (width / 2));
                }
                subTransaction.Commit();
            }
            return createInstance;
        }

        /// <summary>
        /// Applies the same placement, 1100 mm offset and rotation as the overload above, without
        /// reading the width or shifting the instance.
        /// </summary>
        public static FamilyInstance CreateInstance(Document Doc, XYZ placeXyz, Level level, XYZ correctDire,
            FamilySymbol familySymbol)
        {
            FamilyInstance createInstance = null;
            using (SubTransaction subTransaction = new SubTransaction(Doc))
            {
                subTransaction.Start();
                createInstance = Doc.Create.NewFamilyInstance(placeXyz, familySymbol, level,
                    Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                subTransaction.Commit();
            }
            using (SubTransaction subTransaction = new SubTransaction(Doc))
            {
                subTransaction.Start();
                WaterElement.SetEmentOffset(createInstance,
                    JtUnitConversion.MmToFoot(1100));
                XYZ creInstDire = JtXYZ.GetNormal(createInstance.FacingOrientation);
                double angle = JtXYZ.GetAngle(creInstDire, correctDire);
                if (angle == -1)
                {
                    angle = 0;
                }
                Line line = JtXYZ.GetAxisRotation(placeXyz, XYZ.BasisZ);
                ElementTransformUtils.RotateElement(Doc, createInstance.Id, line, JtUnitConversion.AngleToRadian(angle));
                subTransaction.Commit();
            }
            return createInstance;
        }
        #endregion

        /// <summary>
        /// Collects the lines in instance's nested geometry whose line-style name is in
        /// lineStyleNames. The parameter named parmeterName is switched from 0 to 1 before the
        /// geometry is read. The TransactionGroup is rolled back at the end, undoing that change,
        /// while the lines already read are still returned. Revit will not start a TransactionGroup
        /// while a Transaction is open, so callers must not be inside one.
        /// </summary>
        public static List<Line> GetFamilySymbolSideLineByLineStyleName(Document Doc, FamilyInstance instance, List<string> lineStyleNames, string parmeterName = "辅助线")
        {
            var auxiliaryLineParameters = instance.GetParameters(parmeterName).ToList();
            var findLines = new List<Line>();
            using (TransactionGroup transGroup = new TransactionGroup(Doc, "创建"))
            {
                transGroup.Start();
                // Only the first parameter with that name is checked and set; nothing changes when
                // it is absent or already non-zero.
                if (auxiliaryLineParameters != null && auxiliaryLineParameters.Count > 0)
                {
                    if (auxiliaryLineParameters.First().AsInteger() == 0)
                    {
                        using (Transaction transaction = new Transaction(Doc, "开启"))
                        {
                            transaction.Start();
                            auxiliaryLineParameters.First().Set(1);
                            transaction.Commit();
                        }
                    }
                }

                // IncludeNonVisibleObjects keeps hidden geometry, and setting View to the active
                // view decides which view-specific geometry is returned.
                Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options();
                opt.IncludeNonVisibleObjects = true;
                opt.ComputeReferences = true;
                opt.View = Doc.ActiveView;
                GeometryElement geoE = instance.get_Geometry(opt);
                foreach (GeometryObject geoObj in geoE)
                {
                    // Only geometry nested in a GeometryInstance is searched; lines lying directly
                    // at the top level of geoE are not collected.
                    if (geoObj is GeometryInstance)
                    {
                        GeometryInstance geoIns = geoObj as GeometryInstance;
                        foreach (GeometryObject geoObj1 in geoIns.GetInstanceGeometry())
                        {
                            if (geoObj1 is Line)
                            {
                                // Lines without a graphics style are skipped, since Doc.GetElement
                                // would give no element to read a name from.
                                if (geoObj1.GraphicsStyleId == ElementId.InvalidElementId)
                                {
                                    continue;
                                }
                                string name = Doc.GetElement(geoObj1.GraphicsStyleId).Name;
                                if (lineStyleNames.Contains(name))
                                {
                                    findLines.Add(geoObj1 as Line);
                                }
                            }
                        }
                    }
                }
                transGroup.RollBack();
            }

            return findLines;
        }
    }
}
