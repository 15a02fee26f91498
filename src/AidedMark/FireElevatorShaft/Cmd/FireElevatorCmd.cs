/*
 * Draws the annotations of a drainage section through a fire-elevator sump. On launch it switches
 * to the lowest plan view tagged as a plumbing output plan, finds the sump there and derives four
 * pump water levels in millimetres from the sump bottom. It then opens a modeless window that
 * receives this command and a registered external event. The public steps TubeWark, WaterLevel,
 * LeadLabel and FigureAnnotation work on the active section view, build their changes inside
 * transaction groups of small transactions, catch exceptions from their main body into two message
 * buffers, and end with ExportMessage. WaterLevel reads the sump and pump heights set by
 * Initialization, so Initialization must run first; FigureAnnotation looks the sump up again and
 * overwrites sump and sumpDepth but not the pump heights.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using DesignTaskBook.Class;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.AidedMark.FireElevatorShaft.Form;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.FireElevatorShaft.Cmd
{
  /// <summary>
  /// 给水排水消防电梯井排水剖面图
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class FireElevatorCmd : YjBaseCommand
  {
    /// <summary>
    /// External event created and registered in DoWork and handed to the form together with this
    /// command; each DoWork call replaces it with a new instance.
    /// </summary>
    private ExternalEventUtil eventLayoutFurniture;
    /// <summary>
    /// Read-only access to the command data captured by DoWork; it stays null until DoWork has run.
    /// </summary>
    public ExternalCommandData CmdData => cmdData;
    private ExternalCommandData cmdData = null;

    /// <summary>
    /// 执行
    /// </summary>
    /// <param name="commandData"></param>
    /// <param name="message"></param>
    /// <param name="elements"></param>
    /// <returns></returns>
    public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      #region 外部事件
      ///初始化
      Initialization();
      // Initialization above runs outside any try block, so a missing sump in the chosen plan
      // makes First() throw before the window opens. The event is created and registered before
      // the form receives it.
      eventLayoutFurniture = new ExternalEventUtil();

      eventLayoutFurniture.RegisterEvent();
      #endregion
      cmdData = commandData;
      // The form gets this command instance, so its buttons can reach the public annotation steps
      // below.
      FireElevatorForm form = new FireElevatorForm(this, eventLayoutFurniture);
      ObnoRex.RevitCommon.ParentWindowHandle.ParentWPFOwner.SetWinOwner(form);
      form.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
      form.Left = 20;
      form.Top = 180;
      // Show rather than ShowDialog leaves the window modeless, so DoWork returns Succeeded at
      // once while the window stays open at 20, 180 in WPF units, owned by the Revit main window
      // through SetWinOwner.
      form.Show();
      return Result.Succeeded;
    }

    /// <summary>
    /// 创建管井标注
    /// </summary>
    public void TubeWark()
    {
      // Any exception in the loop is caught below and reported to the user as one generic line;
      // the details go to the error log.
      try
      {
        #region 筛选视图内的管道
        // viewSection is null when the active view is not a section, and it feeds both the angle
        // calculation and the rotation axis.
        ViewSection viewSection = Doc.ActiveView as ViewSection;
        var viewDir = Doc.ActiveView.ViewDirection; // 获取剖面视图方向
        // The two vectors returned here serve as the sideways offset directions in the view plane
        // for every label placed by this class.
        var vsXYZ = JtXYZ.GetVertical(viewDir);
        //只提取长度大于 400 的管道
        var pipeArray = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => JtUnitConversion.FootToMm(JtCurve.GetLine(x.GetCurve()).Length) > 400).ToList();
        #endregion
        // Pipes shorter than 400 mm are already filtered out, e.g. a 1.5 ft pipe (457.2 mm) is
        // labelled and a 1.2 ft pipe (365.76 mm) is not. Each note gets its own transaction and
        // Assimilate merges them into one undo step.
        using (TransactionGroup trGroup = new TransactionGroup(Doc, "管井标注"))
        {
          trGroup.Start();
          foreach (Pipe item in pipeArray)
          {
            #region 获取管道连接件的半径
            string radius = null;
            // angle stays 0 for pipes that take the first branch, so their labels are not rotated.
            double angle = 0;
            foreach (Connector connector in item.ConnectorManager.Connectors)
            {
              // Only the first connector is read: its radius in feet is doubled and converted to
              // mm, and ToString prints that double without rounding. A pipe with no connectors
              // leaves radius null.
              radius = "DN" + (JtUnitConversion.FootToMm(connector.Radius * 2)).ToString();
              break;
            }
            #endregion
            var pipeLine = JtCurve.GetLine(item.GetCurve());
            XYZ midPoint = null;
            // 判断是否是横着的管道
            if (!JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(pipeLine.Direction), new XYZ(0, 0, 1), false))
            {
              // Pipes whose direction does not match the Z axis (as judged by IsVectorsEqual with
              // false) get the label 200 mm above the curve midpoint; pipes along Z take the else
              // branch.
              midPoint = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(pipeLine), new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(200));
            }
            else
            {
              // 偏移后的基线
              Line baseLine1 = Line.CreateBound(JtCurve.GetEvaluate(pipeLine), JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(pipeLine), vsXYZ[0], 1));
              // The angle between the upward line and the sideways line is measured in the section
              // view and later passed through AngleToRadian, so it is handled as degrees. The
              // label itself sits 100 mm along vsXYZ[1] from the midpoint.
              Line baseLine2 = Line.CreateBound(JtCurve.GetEvaluate(pipeLine), JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(pipeLine), new XYZ(0, 0, 1), 1));
              angle = JtLine.GetAngle(baseLine2, baseLine1, false, viewSection);
              midPoint = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(pipeLine), vsXYZ[1], JtUnitConversion.MmToFoot(100));
            }
            // 沿视图方向的旋转轴
            Line directionLine = Line.CreateBound(midPoint, JtXYZ.GetExtendPoint(midPoint, viewSection.ViewDirection, 1));
            // The text type is resolved once per pipe, before the transaction that uses it is
            // opened.
            TextNoteType textNoteType = JtText.DFTextNode(Doc, out StringBuilder textSb, 2, FontType.黄体);
            TextNote text = null;
            using (Transaction tr = new Transaction(Doc, "创建文字"))
            {
              tr.Start();
              text = TextNote.Create(Doc, Doc.ActiveView.Id, midPoint, radius, textNoteType.Id);
              // These parameters belong to the shared TextNoteType (text.Symbol), not to the note,
              // so each set changes every note of that type.
              text.Symbol.LookupParameter("显示边框").Set(0);
              text.Symbol.LookupParameter("背景").Set(1);
              text.Symbol.GetParameter("颜色").Set(0x0000ff00);
              // The axis runs through midPoint along the view direction, so the note turns within
              // the view plane; with angle 0 the rotation has no effect.
              ElementTransformUtils.RotateElement(Doc, text.Id, directionLine, JtUnitConversion.AngleToRadian(angle));
              tr.Commit();
            }
          }
          trGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        // ExportMessage below runs in both cases, reporting and then clearing whatever was
        // collected.
        erroeMessage.AddLine(ex.ExceptionMessage());
        userMessage.AddLine("管径标注失败");
      }
      ExportMessage();
    }

    /// <summary>
    /// 初始化命令
    /// </summary>
    public void Initialization()
    {
      // Keeps plan views whose Description contains the plumbing output tag; the null checks drop
      // views that lack the parameter or its value.
      var viewPlanList = Doc.GetElementsByClassAndCategory<ViewPlan>(BuiltInCategory.OST_Views).Where(x => x.GetParameter(BuiltInParameter.VIEW_DESCRIPTION) != null && x.GetParameter(BuiltInParameter.VIEW_DESCRIPTION).AsString() != null && x.GetParameter(BuiltInParameter.VIEW_DESCRIPTION).AsString().Contains("给排水出图平面")).ToList();
      // Sorting by GenLevel elevation in ascending order makes FirstOrDefault pick the lowest
      // tagged plan. That plan becomes the active view, and the first plumbing fixture in it is
      // taken as the sump.
      viewPlanList = viewPlanList.OrderBy(x => x.GenLevel.Elevation).ToList();
      //将视图切换到一层平面
      UIDoc.ActiveView = viewPlanList.FirstOrDefault();
      //获取集水坑
      sump = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PlumbingFixtures, Doc.ActiveView.Id).First();
      // 深度 is read in Revit's internal feet and converted to mm, matching the level elevation
      // below.
      sumpDepth = JtUnitConversion.FootToMm(sump.GetParameter("深度").AsDouble());
      double sumPumpLevel = JtUnitConversion.FootToMm((Doc.GetElement(sump.LevelId) as Level).Elevation);
      // sumpDepth now holds the sump bottom elevation, not a depth. For example, a level at -300
      // mm with a depth of 1200 mm gives -1500.
      sumpDepth = sumPumpLevel - sumpDepth;
      // The pump levels chain upward from the bottom in mm. With a bottom of -1500: stop -1200,
      // start -600, alarm -500, double-pump start -400.
      stopPumpHeight = sumpDepth + 300;
      startPumpHeight = stopPumpHeight + 600;
      policePumpHeight = startPumpHeight + 100;
      doubleStartHeight = policePumpHeight + 100;
    }

    /// <summary>
    /// 水位标注
    /// </summary>
    public void WaterLevel()
    {
      try
      {
        // Labels are keyed by point.ToString(). If two of the eight heights give the same string,
        // Add throws and the catch reports the whole step as failed.
        System.Collections.Generic.Dictionary<string, string> pointDictionary = new Dictionary<string, string>();
        List<XYZ> pointList = new List<XYZ>();//存放所有的点

        #region 求水位
        var viewSection = Doc.ActiveView as ViewSection;
        var viewDir = Doc.ActiveView.ViewDirection; // 获取剖面视图方向
        var vsXYZ = JtXYZ.GetVertical(viewDir);
        // The lowest-level floor in the view supplies floorElevation, which is its level's
        // elevation in feet, not the floor's top face.
        Floor floor = Doc.GetElementsByClassAndCategory<Floor>(BuiltInCategory.OST_Floors, Doc.ActiveView.Id).OrderBy(x => (Doc.GetElement(x.LevelId) as Level).Elevation).First();
        double floorElevation = (Doc.GetElement(floor.LevelId) as Level).Elevation;
        // The first pipe in the view that does not run along Z supplies pipeEvaluate, its midpoint
        // Z in feet.
        Pipe pipe = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => !JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(x.GetCurve()).Direction), new XYZ(0, 0, 1), false)).First();
        double pipeEvaluate = JtCurve.GetEvaluate(JtCurve.GetLine(pipe.GetCurve())).Z;
        FamilyInstance pdk = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_GenericModel, Doc.ActiveView.Id).Where(x => x.Name.Contains("预留洞")).First();
        // The opening height in mm is its level elevation plus its instance elevation parameter.
        double opening = JtUnitConversion.FootToMm((Doc.GetElement(pdk.LevelId) as Level).Elevation) + JtUnitConversion.FootToMm(pdk.GetParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble());
        #endregion

        #region 添加水位标注
        // All marks are built around the centre of the sump's bounding box in the active view,
        // taken as the midpoint of the box diagonal; sumpWd stays in feet.
        BoundingBoxXYZ boundingBox = sump.get_BoundingBox(Doc.ActiveView);
        XYZ max = boundingBox.Max;
        XYZ min = boundingBox.Min;
        Line line = Line.CreateBound(max, min);
        double sumpWd = sump.GetParameter("宽度").AsDouble();
        XYZ point = JtCurve.GetEvaluate(line);
        // UniteZ keeps X and Y and replaces Z. The pump heights are in mm and need MmToFoot,
        // whereas floorElevation and pipeEvaluate are already in feet.
        point = JtXYZ.UniteZ(point, JtUnitConversion.MmToFoot(this.stopPumpHeight));//停泵水位点
        pointList.Add(point);
        pointDictionary.Add(point.ToString(), "停泵水位");
        point = JtXYZ.UniteZ(point, JtUnitConversion.MmToFoot(this.startPumpHeight));//启泵泵水位点
        pointList.Add(point);
        pointDictionary.Add(point.ToString(), "开泵水位");
        point = JtXYZ.UniteZ(point, JtUnitConversion.MmToFoot(this.doubleStartHeight));//双泵开启水位位点
        pointList.Add(point);
        pointDictionary.Add(point.ToString(), "双泵开启水位");
        point = JtXYZ.UniteZ(point, JtUnitConversion.MmToFoot(this.policePumpHeight));//报警水位位点
        pointList.Add(point);
        pointDictionary.Add(point.ToString(), "报警水位");
        point = JtXYZ.UniteZ(point, JtUnitConversion.MmToFoot(this.sumpDepth));//地面水位点
        pointList.Add(point);
        // Points other than the pump levels are labelled with their elevation in metres to one
        // decimal, e.g. -1500 mm gives "-1.5".
        pointDictionary.Add(point.ToString(), (Math.Round(this.sumpDepth / 1000.0, 1)).ToString());
        point = JtXYZ.UniteZ(point, floorElevation);//楼层水位点
        pointList.Add(point);
        pointDictionary.Add(point.ToString(), (Math.Round(JtUnitConversion.FootToMm(floorElevation) / 1000.0, 1)).ToString());
        point = JtXYZ.UniteZ(point, pipeEvaluate);//管道水位点
        pointList.Add(point);
        pointDictionary.Add
          (point.ToString(), (Math.Round(JtUnitConversion.FootToMm(pipeEvaluate) / 1000.0, 1)).ToString());
        point = JtXYZ.UniteZ(point, JtUnitConversion.MmToFoot(opening));//预留洞水位点
        pointList.Add(point);
        pointDictionary.Add(point.ToString(), (Math.Round(opening / 1000.0, 1)).ToString());
        // Sorting by ascending Z makes the loop draw from the lowest mark upward; the side and
        // direction alternation below depends on this order.
        pointList = pointList.OrderBy(x => x.Z).ToList();
        #endregion

        // isLeft toggles before each non-last point and firstFlag flips after each point where
        // isLeft becomes true. Traced: point 0 goes left and down, 1 left and up, 2 right and
        // down, 3 right and up, then the pattern repeats. Each pair of levels therefore shares a
        // side, with its lower marker hanging below and its upper marker rising above.
        bool isLeft = true;
        bool firstFlag = true;
        using (TransactionGroup trGroup = new TransactionGroup(Doc, "水位标注"))
        {
          trGroup.Start();
          #region 批量创建水位标注及引线
          for (int i = 0; i < pointList.Count; i++)
          {
            Line tempLine = null;
            Line tempLine1 = null;
            Line tempLine2 = null;
            Line tempLine3 = null;
            XYZ tempXYZ = null;
            string text = "";
            // The highest point always gets an upward marker. Its side comes from firstFlag as
            // left by the points below; with eight points that is the vsXYZ[1] side. The i - 1
            // lookup relies on there being more than one point.
            if (i == pointList.Count() - 1)
            {
              double d = JtUnitConversion.FootToMm(Math.Abs(pointList[i].Z - pointList[i - 1].Z));
              if (firstFlag)
              {
                // The guide line starts sumpWd + 1000 mm out on one side and runs across to sumpWd
                // / 2 on the other, so its direction points from the marker back toward and past
                // the sump centre.
                tempLine = Line.CreateBound(JtXYZ.GetExtendPoint(pointList[i], vsXYZ[0], sumpWd + JtUnitConversion.MmToFoot(1000))
                  , JtXYZ.GetExtendPoint(pointList[i], vsXYZ[1], sumpWd / 2));
              }
              else
              {
                tempLine = Line.CreateBound(JtXYZ.GetExtendPoint(pointList[i], vsXYZ[1], sumpWd + JtUnitConversion.MmToFoot(1000))
                  , JtXYZ.GetExtendPoint(pointList[i], vsXYZ[0], sumpWd / 2));
              }
              text = pointDictionary[pointList[i].ToString()];
              // The marker is a triangle whose tip touches the level 200 mm in from the guide
              // start. Its flat edge lies 200 mm above, from the start to 400 mm in, and it has a
              // 1000 mm shelf (tempLine3) running from hLinePoint to dsPoint.
              XYZ vLinePoint = JtXYZ.GetExtendPoint(tempLine.GetEndPoint(0), tempLine.Direction, JtUnitConversion.MmToFoot(200));
              XYZ hLinePoint = JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(vLinePoint, tempLine.Direction.Negate(), JtUnitConversion.MmToFoot(200)), new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(200));
              XYZ ldPoint = JtXYZ.GetExtendPoint(hLinePoint, tempLine.Direction, JtUnitConversion.MmToFoot(400));
              XYZ dsPoint = JtXYZ.GetExtendPoint(ldPoint, tempLine.Direction, JtUnitConversion.MmToFoot(600));
              tempLine1 = Line.CreateBound(vLinePoint, hLinePoint);
              tempLine2 = Line.CreateBound(vLinePoint, ldPoint);
              tempLine3 = Line.CreateBound(hLinePoint, dsPoint);
              // The text is anchored 100 mm above hLinePoint when the guide runs along vsXYZ[0],
              // and above the far end of the shelf otherwise.
              if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(tempLine.Direction), vsXYZ[0], false))
              {
                tempXYZ = JtXYZ.GetExtendPoint(hLinePoint, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
              }
              else
              {
                tempXYZ = JtXYZ.GetExtendPoint(dsPoint, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
              }

            }
            else
            {
              double d = JtUnitConversion.FootToMm(Math.Abs(pointList[i].Z - pointList[i + 1].Z));
              // This toggle runs before isLeft is read, so the first point starts with isLeft
              // false.
              if (isLeft)
              {
                isLeft = false;
              }
              else
              {
                isLeft = true;
              }
              if (firstFlag)
              {
                //水位数据在左边
                tempLine = Line.CreateBound(JtXYZ.GetExtendPoint(pointList[i], vsXYZ[0], sumpWd + JtUnitConversion.MmToFoot(1000))
                  , JtXYZ.GetExtendPoint(pointList[i], vsXYZ[1], sumpWd / 2));
                text = pointDictionary[pointList[i].ToString()];
                if (isLeft)
                {
                  // With isLeft true the triangle opens upward and the text sits 100 mm above the
                  // shelf's far end.
                  XYZ vLinePoint = JtXYZ.GetExtendPoint(tempLine.GetEndPoint(0), tempLine.Direction, JtUnitConversion.MmToFoot(200));
                  XYZ hLinePoint = JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(vLinePoint, tempLine.Direction.Negate(), JtUnitConversion.MmToFoot(200)), new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(200));
                  XYZ ldPoint = JtXYZ.GetExtendPoint(hLinePoint, tempLine.Direction, JtUnitConversion.MmToFoot(400));
                  XYZ dsPoint = JtXYZ.GetExtendPoint(ldPoint, tempLine.Direction, JtUnitConversion.MmToFoot(600));
                  tempLine1 = Line.CreateBound(vLinePoint, hLinePoint);
                  tempLine2 = Line.CreateBound(vLinePoint, ldPoint);
                  tempLine3 = Line.CreateBound(hLinePoint, dsPoint);
                  tempXYZ = JtXYZ.GetExtendPoint(dsPoint, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
                }
                else
                {
                  // With isLeft false the triangle hangs 200 mm below the level and the text sits
                  // 30 mm under the shelf's far end.
                  XYZ vLinePoint = JtXYZ.GetExtendPoint(tempLine.GetEndPoint(0), tempLine.Direction, JtUnitConversion.MmToFoot(200));
                  XYZ hLinePoint = JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(vLinePoint, tempLine.Direction.Negate(), JtUnitConversion.MmToFoot(200)), new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(200));
                  XYZ ldPoint = JtXYZ.GetExtendPoint(hLinePoint, tempLine.Direction, JtUnitConversion.MmToFoot(400));
                  XYZ dsPoint = JtXYZ.GetExtendPoint(ldPoint, tempLine.Direction, JtUnitConversion.MmToFoot(600));
                  tempLine1 = Line.CreateBound(vLinePoint, hLinePoint);
                  tempLine2 = Line.CreateBound(vLinePoint, ldPoint);
                  tempLine3 = Line.CreateBound(hLinePoint, dsPoint);
                  tempXYZ = JtXYZ.GetExtendPoint(dsPoint, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(30));
                }
                // firstFlag flips only after the upper mark of a pair, which moves the next pair
                // to the other side.
                if (isLeft)
                {
                  firstFlag = false;
                }
              }
              else
              {
                //水位数据在右边
                tempLine = Line.CreateBound(JtXYZ.GetExtendPoint(pointList[i], vsXYZ[1], sumpWd + JtUnitConversion.MmToFoot(1000))
                  , JtXYZ.GetExtendPoint(pointList[i], vsXYZ[0], sumpWd / 2));
                // On this side the text is anchored at hLinePoint, the guide-start end of the
                // shelf, instead of dsPoint.
                text = pointDictionary[pointList[i].ToString()];
                if (isLeft)
                {
                  XYZ vLinePoint = JtXYZ.GetExtendPoint(tempLine.GetEndPoint(0), tempLine.Direction, JtUnitConversion.MmToFoot(200));
                  XYZ hLinePoint = JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(vLinePoint, tempLine.Direction.Negate(), JtUnitConversion.MmToFoot(200)), new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(200));
                  XYZ ldPoint = JtXYZ.GetExtendPoint(hLinePoint, tempLine.Direction, JtUnitConversion.MmToFoot(400));
                  XYZ dsPoint = JtXYZ.GetExtendPoint(ldPoint, tempLine.Direction, JtUnitConversion.MmToFoot(600));
                  tempLine1 = Line.CreateBound(vLinePoint, hLinePoint);
                  tempLine2 = Line.CreateBound(vLinePoint, ldPoint);
                  tempLine3 = Line.CreateBound(hLinePoint, dsPoint);
                  tempXYZ = JtXYZ.GetExtendPoint(hLinePoint, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
                }
                else
                {
                  XYZ vLinePoint = JtXYZ.GetExtendPoint(tempLine.GetEndPoint(0), tempLine.Direction, JtUnitConversion.MmToFoot(200));
                  XYZ hLinePoint = JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(vLinePoint, tempLine.Direction.Negate(), JtUnitConversion.MmToFoot(200)), new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(200));
                  XYZ ldPoint = JtXYZ.GetExtendPoint(hLinePoint, tempLine.Direction, JtUnitConversion.MmToFoot(400));
                  XYZ dsPoint = JtXYZ.GetExtendPoint(ldPoint, tempLine.Direction, JtUnitConversion.MmToFoot(600));
                  tempLine1 = Line.CreateBound(vLinePoint, hLinePoint);
                  tempLine2 = Line.CreateBound(vLinePoint, ldPoint);
                  tempLine3 = Line.CreateBound(hLinePoint, dsPoint);
                  tempXYZ = JtXYZ.GetExtendPoint(hLinePoint, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(30));
                }
                // This flips back, so the next pair returns to the first side.
                if (isLeft)
                {
                  firstFlag = true;
                }
              }
            }
            // Pump labels get their height in metres in front, unrounded, e.g. a stopPumpHeight of
            // -1200 gives "-1.2(停泵水位)".
            if (text.Equals("双泵开启水位"))
            {
              text = (this.doubleStartHeight / 1000.0) + "(" + text + ")";
            }
            if (text.Equals("报警水位"))
            {
              text = (this.policePumpHeight / 1000.0) + "(" + text + ")";
            }
            if (text.Equals("停泵水位"))
            {
              text = (this.stopPumpHeight / 1000.0) + "(" + text + ")";
            }
            if (text.Equals("开泵水位"))
            {
              text = (this.startPumpHeight / 1000.0) + "(" + text + ")";
            }

            TextNoteType textNoteType = JtText.DFTextNode(Doc, out StringBuilder textSb, 2, FontType.黄体);
            using (Transaction tr = new Transaction(Doc, "创建文字"))
            {
              tr.Start();
              // Like the diameter labels, border, background, colour and a 1 mm text size are set
              // on the shared text type.
              TextNote text2 = TextNote.Create(Doc, Doc.ActiveView.Id, tempXYZ, text, textNoteType.Id);
              text2.Symbol.GetParameter("显示边框").Set(0);
              text2.Symbol.GetParameter("背景").Set(1);
              text2.Symbol.GetParameter("颜色").Set(0x0000ff00);
              text2.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(1));
              tr.Commit();
            }
            using (Transaction tr = new Transaction(Doc, "引线"))
            {
              tr.Start();
              // The guide line is drawn in light grey under the 辅助线 style and the three marker
              // lines in green under 引线.
              Doc.Create.NewDetailCurve(Doc.ActiveView, tempLine).SetLineColor(Doc, "辅助线", new Color(0xf5, 0xf5, 0xf5), -1);
              Doc.Create.NewDetailCurve(Doc.ActiveView, tempLine1).SetLineColor(Doc, "引线", new Color(0x00, 0xee, 0x00), -1);
              Doc.Create.NewDetailCurve(Doc.ActiveView, tempLine2).SetLineColor(Doc, "引线", new Color(0x00, 0xee, 0x00), -1);
              Doc.Create.NewDetailCurve(Doc.ActiveView, tempLine3).SetLineColor(Doc, "引线", new Color(0x00, 0xee, 0x00), -1);
              tr.Commit();
            }
          }
          #endregion
          trGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        erroeMessage.AddLine(ex.ExceptionMessage());
        userMessage.AddLine("水位标注失败");
      }
      ExportMessage();
    }

    /// <summary>
    /// 引线标注
    /// </summary>
    public void LeadLabel()
    {
      try
      {
        // PickPoint further down needs a work plane in the active view. Whatever SetSketchPlane
        // writes to sbdump goes into the error buffer, and ExportMessage logs it.
        UIDoc.RefreshActiveView();
        Doc.ActiveView.SetSketchPlane(Doc, out StringBuilder sbdump);
        erroeMessage.AddLine(sbdump);
        #region 获取剖面视图
        var viewSection = Doc.ActiveView as ViewSection;
        var viewDir = Doc.ActiveView.ViewDirection; // 获取剖面视图方向
        var vsXYZ = JtXYZ.GetVertical(viewDir);
        #endregion

        #region 筛选预留洞
        // Takes the first instance in the view whose name contains 预留洞; First throws if there is
        // none. The label text is the family name, two spaces and width X height in mm, e.g.
        // "<name>  200X300".
        var pdk = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.INVALID, Doc.ActiveView.Id).Where(x => x.Name.Contains("预留洞")).First();
        string dkjbzhi = pdk.Symbol.GetParameter("族名称").AsString() + "  " + (JtUnitConversion.FootToMm(pdk.GetParameter("预留洞宽度").AsDouble())).ToString()
          + "X" + (JtUnitConversion.FootToMm(pdk.GetParameter("预留洞高度").AsDouble())).ToString();
        // The cast assumes a point-based instance; this point anchors the opening's leader.
        XYZ locationP = (pdk.Location as LocationPoint).Point;
        #endregion

        #region 引线标注
        // Only pipes along Z are kept, ordered by midpoint Z from highest to lowest, so pipeOne is
        // the highest riser.
        var allPipe = Doc.GetElementsByClassAndCategory<Pipe>(BuiltInCategory.OST_PipeCurves, Doc.ActiveView.Id).Where(x => JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(x.GetCurve()).Direction), new XYZ(0, 0, 1), false)).OrderByDescending(x => JtCurve.GetEvaluate(JtCurve.GetLine(x.GetCurve())).Z).ToList();
        Pipe pipeOne = allPipe.First();
        string pipeXtmc = pipeOne.GetParameter("系统名称").AsString();
        var pipPeLine1 = JtCurve.GetLine(pipeOne.GetCurve());
        XYZ pipePoint = JtXYZ.UniteZ(JtCurve.GetEvaluate(pipPeLine1), 0);
        // 偏移后的基线
        Line baseLine2 = pipPeLine1;
        // Two 10 ft probes run from pipeOne's midpoint, one along each sideways vector, to find
        // neighbouring risers.
        Line baseLine11 = Line.CreateBound(JtCurve.GetEvaluate(baseLine2), JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(baseLine2), vsXYZ[0], 10));
        Line baseLine22 = Line.CreateBound(JtCurve.GetEvaluate(baseLine2), JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(baseLine2), vsXYZ[1], 10));
        pipePoint = JtXYZ.UniteZ(JtCurve.GetEvaluate(baseLine2), 0);
        //遍历管道确定引线方向
        XYZ leftOrRight = null;
        foreach (Pipe item in allPipe)
        {
          Line pipeLine2 = JtCurve.GetLine(item.GetCurve());
          XYZ itemPoint = JtXYZ.UniteZ(JtCurve.GetEvaluate(pipeLine2), 0);
          XYZ ip1 = JtLine.GetInterPoint(baseLine11, pipeLine2, false, viewSection);
          XYZ ip2 = JtLine.GetInterPoint(baseLine22, pipeLine2, false, viewSection);
          // The leader points away from a pipe hit by a probe. Later pipes overwrite earlier ones,
          // and ip2 is checked after ip1, so it wins for the same pipe. If nothing is hit,
          // leftOrRight stays null.
          if (ip1 != null)
          {
            leftOrRight = vsXYZ[1];
          }
          if (ip2 != null)
          {
            leftOrRight = vsXYZ[0];
          }
        }
        #endregion
        #region 引线
        var pipePoint2 = JtCurve.GetEvaluate(pipPeLine1);
        // The leader rises 800 mm sideways and 500 mm up from the pipe midpoint, then runs a
        // further 800 mm shelf; the text sits 100 mm above the shelf's midpoint.
        XYZ pipeLinkPoint = JtXYZ.GetExtendPoint(JtXYZ.GetExtendPoint(pipePoint2, leftOrRight, JtUnitConversion.MmToFoot(800)), new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(500));
        XYZ pipeLinkPoint2 = JtXYZ.GetExtendPoint(pipeLinkPoint, leftOrRight, JtUnitConversion.MmToFoot(800));
        Line pipeLink1 = Line.CreateBound(pipePoint2, pipeLinkPoint);
        Line pipeLink2 = Line.CreateBound(pipeLinkPoint, pipeLinkPoint2);
        XYZ textPoint = JtXYZ.GetExtendPoint(JtCurve.GetEvaluate(pipeLink2), new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
        TextNoteType textNoteType = JtText.DFTextNode(Doc, out StringBuilder textSb, 2, FontType.黄体);
        #endregion
        // The two leader lines and the text are collected by id and merged into one Revit group.
        using (TransactionGroup writeGroup = new TransactionGroup(Doc, "引线标注"))
        {
          writeGroup.Start();
          List<ElementId> idList = new List<ElementId>();
          using (Transaction tr = new Transaction(Doc, "引线"))
          {
            tr.Start();
            DetailCurve line1 = Doc.Create.NewDetailCurve(Doc.ActiveView, pipeLink1).SetLineColor(Doc, "引线", new Color(0x00, 0xee, 0x00), -1) as DetailCurve;
            DetailCurve line2 = Doc.Create.NewDetailCurve(Doc.ActiveView, pipeLink2).SetLineColor(Doc, "引线", new Color(0x00, 0xee, 0x00), -1) as DetailCurve;
            idList.Add(line1.Id);
            idList.Add(line2.Id);
            tr.Commit();
          }
          using (Transaction tr = new Transaction(Doc, "创建文字"))
          {
            tr.Start();
            TextNote text = TextNote.Create(Doc, Doc.ActiveView.Id, textPoint, pipeXtmc, textNoteType.Id);
            text.Symbol.GetParameter("显示边框").Set(0);
            text.Symbol.GetParameter("背景").Set(1);
            text.Symbol.GetParameter("颜色").Set(0x0000ff00);
            text.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(1));
            idList.Add(text.Id);
            tr.Commit();
          }
          using (Transaction tr = new Transaction(Doc, "成组"))
          {
            tr.Start();
            Group group1 = Doc.Create.NewGroup(idList);
            // Naming the group type after the new group's own id keeps each type name distinct.
            group1.GroupType.Name = "引线标注-" + group1.Id?.ToString();
            tr.Commit();
          }
          writeGroup.Assimilate();
        }
        #region 引线标注预留洞
        // The shelf length scales with the label: 80 mm per character, so a 12-character label
        // gives 960 mm.
        double rightLength = dkjbzhi.Length * JtUnitConversion.MmToFoot(80);
        JtTaskDialog.Show(TaskDialog, "请选择预留洞引线标注放置点");
        // Cancelling the pick throws, the catch reports "引线标注失败", and the pipe leader group above
        // has already been assimilated, so it stays.
        XYZ dkPoint = UIDoc.Selection.PickPoint("引线标注放置点");
        // The picked point is projected onto a 20 ft horizontal line through the opening, which
        // keeps it at the opening's height. pdkLink2 then gives the sideways direction toward the
        // pick. A pick that projects exactly onto the opening makes CreateBound throw.
        Line pdkLink1 = Line.CreateBound(JtXYZ.GetExtendPoint(locationP, vsXYZ[0], 10), JtXYZ.GetExtendPoint(locationP, vsXYZ[1], 10));
        XYZ pdkPoint = pdkLink1.Project(dkPoint).XYZPoint;
        Line pdkLink2 = Line.CreateBound(locationP, pdkPoint);
        //引线方向
        dkPoint = new XYZ(pdkPoint.X, pdkPoint.Y, dkPoint.Z);
        // dkPoint keeps the projected X and Y with the picked Z. The leader runs from the opening
        // to that point and the shelf extends rightLength further away from the opening.
        XYZ pdkLinkPoint2 = JtXYZ.GetExtendPoint(dkPoint, pdkLink2.Direction, rightLength);
        Line pdkLink3 = Line.CreateBound(locationP, dkPoint);
        Line pdkLink4 = Line.CreateBound(dkPoint, pdkLinkPoint2);
        #endregion
        using (TransactionGroup writeGroup = new TransactionGroup(Doc, "引线标注"))
        {
          writeGroup.Start();
          List<ElementId> idList = new List<ElementId>();
          using (Transaction tr = new Transaction(Doc, "引线"))
          {
            tr.Start();
            DetailCurve line1 = Doc.Create.NewDetailCurve(Doc.ActiveView, pdkLink3).SetLineColor(Doc, "引线", new Color(0x00, 0xee, 0x00), -1) as DetailCurve;
            DetailCurve line2 = Doc.Create.NewDetailCurve(Doc.ActiveView, pdkLink4).SetLineColor(Doc, "引线", new Color(0x00, 0xee, 0x00), -1) as DetailCurve;
            idList.Add(line1.Id);
            idList.Add(line2.Id);
            tr.Commit();
          }
          //获取引线点
          XYZ xt_pdkPoint = null;
          // The text goes 100 mm above the shelf's start when the shelf runs along vsXYZ[0], and
          // above its far end otherwise.
          if (JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(pdkLink2.Direction), vsXYZ[0], false))
          {
            xt_pdkPoint = JtXYZ.GetExtendPoint(dkPoint, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
          }
          else
          {
            xt_pdkPoint = JtXYZ.GetExtendPoint(pdkLinkPoint2, new XYZ(0, 0, 1), JtUnitConversion.MmToFoot(100));
          }
          using (Transaction tr = new Transaction(Doc, "创建文字"))
          {
            tr.Start();
            TextNote text = TextNote.Create(Doc, Doc.ActiveView.Id, xt_pdkPoint, dkjbzhi, textNoteType.Id);
            text.Symbol.GetParameter("显示边框").Set(0);
            text.Symbol.GetParameter("背景").Set(1);
            text.Symbol.GetParameter("颜色").Set(0x0000ff00);
            text.Symbol.GetParameter("文字大小").Set(JtUnitConversion.MmToFoot(1));
            idList.Add(text.Id);
            tr.Commit();
          }
          using (Transaction tr = new Transaction(Doc, "成组"))
          {
            tr.Start();
            Group group1 = Doc.Create.NewGroup(idList);
            group1.GroupType.Name = "引线标注-" + group1.Id?.ToString();
            tr.Commit();
          }
          writeGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        erroeMessage.AddLine(ex.ExceptionMessage());
        userMessage.AddLine("引线标注失败");
      }
      ExportMessage();
    }

    /// <summary>
    /// 图名标注
    /// </summary>
    public void FigureAnnotation()
    {
      // This lookup, the parameter reads and the family load all sit outside the try block, so
      // errors here go straight to the caller and ExportMessage does not run.
      sump = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_PlumbingFixtures, Doc.ActiveView.Id).First();
      sumpDepth = JtUnitConversion.FootToMm(sump.GetParameter("深度").AsDouble());
      double sumPumpLevel = JtUnitConversion.FootToMm((Doc.GetElement(sump.LevelId) as Level).Elevation);
      // The same bottom elevation as in Initialization is computed again into the shared fields,
      // but the pump heights derived from it are not updated.
      sumpDepth = sumPumpLevel - sumpDepth;
      BoundingBoxXYZ boundingBox = sump.get_BoundingBox(Doc.ActiveView);
      XYZ max = boundingBox.Max;
      XYZ min = boundingBox.Min;
      Line line = Line.CreateBound(max, min);
      double sumpWd = sump.GetParameter("宽度").AsDouble();
      XYZ point = JtCurve.GetEvaluate(line);
      point = JtXYZ.UniteZ(point, JtUnitConversion.MmToFoot(this.sumpDepth));//集水坑底标高点
      // The title mark is placed 2000 mm below the sump bottom, at the centre of the sump's box.
      XYZ endPoint = JtXYZ.GetExtendPoint(point, new XYZ(0, 0, -1), JtUnitConversion.MmToFoot(2000));
      string text = "消防电梯集水坑剖面图";
      string scale = Doc.ActiveView.GetParameter("视图比例").AsValueString();
      Family imnFamily = null;
      // A family named 图名标注 already in the document is reused; otherwise one is loaded from the
      // program folder under FamilyLib\2018.
      List<Family> imn = Doc.GetElementsByClassAndCategory<Family>(BuiltInCategory.INVALID).Where(x => x.Name.Equals("图名标注")).ToList();
      if (imn.Count > 0)
      {
        imnFamily = imn.First();
      }
      else
      {
        string path = null;
        //Revit 2018版本，非指定标准版本统一按此版本找族
        path = BPath.ProgramPath + @"\FamilyLib\2018\WaterHeater\DF-图名标注.rfa";
        imnFamily = JtFamily.Load(Doc, "DF-图名标注", path, out StringBuilder sb);
      }
      try
      {
        using (TransactionGroup writeGroup = new TransactionGroup(Doc, "图名标注"))
        {
          writeGroup.Start();
          ElementId imId = imnFamily.GetFamilySymbolIds().First();
          FamilySymbol imFs = Doc.GetElement(imId) as FamilySymbol;
          // An inactive symbol is activated in its own transaction before any instance of it is
          // created.
          if (!imFs.IsActive)
          { using (Transaction activate = new Transaction(Doc, "激活族")) { activate.Start(); imFs.Activate(); activate.Commit(); } }
          // The line length is 5 mm per character of title plus scale: the 10-character title
          // gives 50, and a 6-character scale such as "1 : 50" adds 30, for 80 mm.
          double xt_length = text.Length * 5 + scale.Length * 5;
          FamilyInstance imInstance = null;
          using (Transaction tr = new Transaction(Doc, "布置"))
          {
            tr.Start();
            // The overload that takes a view places the title as a view-specific instance in the
            // active section.
            imInstance = Doc.Create.NewFamilyInstance(endPoint, imFs, Doc.ActiveView);
            tr.Commit();
          }
          using (Transaction tr = new Transaction(Doc, "修改"))
          {
            tr.Start();
            imInstance.GetParameters("图名").First().Set(text);
            imInstance.GetParameters("比例").First().Set(scale);
            imInstance.GetParameters("标注类型").First().Set(0);
            imInstance.GetParameter("线长").Set(JtUnitConversion.MmToFoot(xt_length));
            //设置颜色
            JtElement.SetColor(imInstance.Id, new Color(0x00, 0xee, 0x00), Doc.ActiveView);
            tr.Commit();
          }
          writeGroup.Assimilate();
        }
      }
      catch (Exception ex)
      {
        erroeMessage.AddLine(ex.ExceptionMessage());
        userMessage.AddLine("图名标注放置失败");
      }
      ExportMessage();
    }

    /// <summary>
    /// 错误收集器
    /// </summary>
    private DebugLog errorLog = new DebugLog("消防电梯井排水剖面图", SoftWareType.Default);
    /// <summary>
    /// 报错信息收集器
    /// </summary>
    private StringBuilder erroeMessage = new StringBuilder();
    /// <summary>
    /// 用户信息收集器
    /// </summary>
    private StringBuilder userMessage = new StringBuilder();
    #region 结构变量
    /// <summary>
    /// 停泵水位
    /// </summary>
    public double stopPumpHeight = 0;
    /// <summary>
    /// 启泵水位
    /// </summary>
    public double startPumpHeight = 0;
    /// <summary>
    /// 报警水位
    /// </summary>
    public double policePumpHeight = 0;
    /// <summary>
    /// 双泵开启水位
    /// </summary>
    public double doubleStartHeight = 0;
    /// <summary>
    /// 集水坑
    /// </summary>
    private FamilyInstance sump = null;
    /// <summary>
    /// 集水坑深度
    /// </summary>
    private double sumpDepth = 0;
    #endregion
    /// <summary>
    /// 消息汇总输出模块
    /// </summary>
    public void ExportMessage()
    {
      // The error text goes to the log and the user text to a dialog. Both buffers are then
      // cleared, so each step reports only its own messages.
      if (this.erroeMessage.Length > 0)
      {
        this.errorLog.Error(this.erroeMessage.ToString());
      }
      if (this.userMessage.Length > 0)
      {
        JtTaskDialog.Show(TaskDialog, userMessage.ToString());
      }
      this.erroeMessage.Clear();
      this.userMessage.Clear();
    }
  }
}
