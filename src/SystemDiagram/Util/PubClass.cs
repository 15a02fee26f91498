/*
 * For each given level, draws a long horizontal detail line in a drafting view at a height taken
 * from the level's parameter. Near that line's left end it adds a V-shaped elevation mark, a
 * horizontal leader and two text notes: the elevation in metres and the level name. The document
 * is regenerated so the notes' heights can be read, and each note is then lifted by that height
 * times the view scale. Element creation and Regenerate need an open Revit transaction. Only the
 * long lines are returned.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using System;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.SystemDiagram.Util
{
    public class PubClass
    {
        /// <summary>
        /// 绘制标高转换线功能
        /// </summary>
        /// <param name="Doc">当前文档对象</param>
        /// <param name="draftingview">当前视口</param>
        /// <param name="levelList">传入的标高列表</param>
        public static List<DetailCurve> ElevationTransferLine(Document Doc, ViewDrafting draftingview, List<Level> levelList)
        {
            List<DetailCurve> detailCurves = new List<DetailCurve>();

            //生成当前视口比例的转换线的末端引线长度和比例线内嵌引线长度
            double lengths = 3.048007590132827;

            //新建一个文字类型
            TextNoteType wTextType = TagHelp.GetOrCreateTextNoteType(Doc, "DF_gnlgLevel_white", 4, new Autodesk.Revit.DB.Color(255, 255, 255), 1, 0.7);


            // An empty level list returns an empty list. A level without a parameter named 立面
            // makes LookupParameter return null, and the AsDouble call then throws.
            foreach (Level levels in levelList)
            {
                //获取标高立面标记数值
                double elevations = levels.LookupParameter("立面").AsDouble() * 304.8 / 100;
                //设置转换线起点
                XYZ start = new XYZ(-80, elevations / lengths, elevations);
                //设置转换线终点
                XYZ end = new XYZ(200, elevations / lengths, elevations);

                //绘制转换起始线
                Line oneline = Line.CreateBound(start, end);
                // The endpoints are read back so the end can be pushed along X: the line from X
                // -80 to 200 becomes -80 to 280, with the same Y and Z.
                XYZ lineStart = oneline.GetEndPoint(0);
                XYZ lineened = oneline.GetEndPoint(1);
                //末端处延伸80毫米开始相交
                lineened = new XYZ(lineened.X + 80, lineened.Y, lineened.Z);
                Line newOneLine = Line.CreateBound(lineStart, lineened);
                DetailCurve oneDetailCurves = Doc.Create.NewDetailCurve(draftingview, newOneLine);
                oneDetailCurves.LineStyle = TagHelp.GetOrCreateGraphicsStyle(Doc, "DF_geshuisss_wStyle", new Autodesk.Revit.DB.Color(224, 238, 238), 12, GraphicsStyleType.Projection, null);
                detailCurves.Add(oneDetailCurves);


                //最前方标高处理判断
                XYZ sort = lineStart;
                // Chooses the endpoint with the smaller X. Because the line runs from -80 to 280,
                // lineStart is the one chosen here.
                if (lineStart.X > lineened.X)
                {
                    sort = lineened;
                }
                //绘制标高尺寸试线
                //起立标高点衔接线段
                XYZ oneVec = sort + XYZ.BasisX * 1000 / 1016;
                XYZ oneRightVec = oneVec + XYZ.BasisY * 1000 / 1016 + XYZ.BasisX * 1000 / 1016;
                XYZ oneLeftVec = oneVec + XYZ.BasisY * 1000 / 1016 + -XYZ.BasisX * 1000 / 1016;
                //基准线起始
                XYZ basicstart = oneRightVec + -XYZ.BasisX * 1935 / 304.8;
                // Elevation in feet is converted to metres and shown with three decimals, e.g. 10
                // ft gives "3.048".
                string heightNum = Math.Round(levels.Elevation * 0.3048, 3).ToString("f3");
                XYZ basicend = basicstart + XYZ.BasisX * 970 / 304.8;
                //绘制短斜线
                DetailCurve lineOne = Doc.Create.NewDetailCurve(draftingview, Line.CreateBound(oneVec, oneLeftVec));
                lineOne.LineStyle = TagHelp.GetOrCreateGraphicsStyle(Doc, "DF_geshuiss_wStyle", new Autodesk.Revit.DB.Color(0, 255, 0), 12, GraphicsStyleType.Projection, null);
                //绘制垂直线--从当前的标高开始绘制
                DetailCurve lineTwo = Doc.Create.NewDetailCurve(draftingview, Line.CreateBound(oneVec, oneRightVec));
                lineTwo.LineStyle = TagHelp.GetOrCreateGraphicsStyle(Doc, "DF_geshuiss_wStyle", new Autodesk.Revit.DB.Color(0, 255, 0), 12, GraphicsStyleType.Projection, null);
                //绘制水平线--标高水平线
                DetailCurve lineThere = Doc.Create.NewDetailCurve(draftingview, Line.CreateBound(oneRightVec, basicstart));
                lineThere.LineStyle = TagHelp.GetOrCreateGraphicsStyle(Doc, "DF_geshuiss_wStyle", new Autodesk.Revit.DB.Color(0, 255, 0), 12, GraphicsStyleType.Projection, null);
                //标高数值标记
                TextNote numbertext = TextNote.Create(Doc, draftingview.Id, basicstart, heightNum, wTextType.Id);
                //标高名称标记
                TextNote nametext = TextNote.Create(Doc, draftingview.Id, basicend, "  (" + levels.Name + ")", wTextType.Id);


                // The document is regenerated so the new notes are up to date before their Height
                // is read below.
                Doc.Regenerate();

                //获取文件创建当前文字的顶部位置
                XYZ newnumberPoint = basicstart + (numbertext.Height * draftingview.Scale * (XYZ.BasisY));
                XYZ newnamePoint = basicend + (nametext.Height * draftingview.Scale * (XYZ.BasisY));
                //移动数值的覆盖层的顶部
                ElementTransformUtils.MoveElement(Doc, numbertext.Id, newnumberPoint.Subtract(basicstart));
                ElementTransformUtils.MoveElement(Doc, nametext.Id, newnamePoint.Subtract(basicend));
            }
            // The list holds one extended line per level. The mark lines and text notes are left
            // in the view but not returned.
            return detailCurves;
        }
    }
}
