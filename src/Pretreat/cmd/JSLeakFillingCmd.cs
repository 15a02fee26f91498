/*
 * Checks a Revit model for the data that automatic water supply and drainage design needs: tagged
 * rooms, shaft rooms, door parameters and roof-type levels. Each failed check appends a numbered
 * line to one shared StringBuilder. If nothing was appended, a summary of everything found is
 * written instead. The result is shown in a task dialog.
 */
using ObnoRex.RevitCommon.Command;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.cmd
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class JSLeakFillingCmd : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            StringBuilder sb = new StringBuilder();
            // Shared counter for the numbered problem lines; with two failed checks the lines read
            // "1、…" and "2、…".
            int num = 0;
            //遍历房间,获取户型ID
            Autodesk.Revit.DB.Architecture.RoomFilter filter = new Autodesk.Revit.DB.Architecture.RoomFilter();
            FilteredElementCollector fec = new FilteredElementCollector(Doc);
            // A room counts only if both parameters exist and hold a non-empty string.
            var rooms = fec.WherePasses(filter).Where(x => x.Location != null && x.LookupParameter("单元信息") != null && !string.IsNullOrEmpty(x.LookupParameter("单元信息").AsString())
                           && x.LookupParameter("户型信息") != null && !string.IsNullOrEmpty(x.LookupParameter("户型信息").AsString())).Cast<Autodesk.Revit.DB.Architecture.Room>();
            // Count() runs the whole collector query again each time it is called.
            if (rooms.Count() < 1)
                sb.AppendLine((++num).ToString() + "、请在项目参数中给房间设置\"单元信息\"和\"户型信息\"参数,不设置会影响给排水自动设计!");
            // WherePasses changes the collector it is called on, so each check needs a new
            // collector to keep earlier filters from combining with it.
            fec = new FilteredElementCollector(Doc);
            // Only checks that the parameter exists; an empty value still passes.
            var rooms1 = fec.WherePasses(filter).Where(x => x.Location != null && x.LookupParameter("户型ID") != null).Cast<Autodesk.Revit.DB.Architecture.Room>();
            if (rooms1.Count() < 1)
                sb.AppendLine((++num).ToString() + "、请在项目参数中给房间设置\"户型ID\"参数,不设置会影响给排水自动设计!");
            fec = new FilteredElementCollector(Doc);
            // Uses the room filter, so only rooms are matched by name. The Contains match is
            // case-sensitive, which is why both "SJ" and "sj" are listed.
            var spaces = fec.WherePasses(filter).Where(x => x.Location != null && (x.Name.Contains("暖井") || x.Name.Contains("水井") || x.Name.Contains("水暖") || x.Name.Contains("SJ") || x.Name.Contains("sj")));
            if (spaces.Count() < 1)
                sb.AppendLine((++num).ToString() + "、请设置暖井|水井|水暖井|SJ");
            fec = new FilteredElementCollector(Doc);
            // Only the first door instance is inspected. With no doors at all, the three door
            // checks are skipped and add no message.
            FamilyInstance door = fec.OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).FirstOrDefault() as FamilyInstance;
            if (door != null)
            {
                Parameter apartmentDoorParam = door.LookupParameter("户型门");
                if (apartmentDoorParam == null)
                    sb.AppendLine((++num).ToString() + "、请在户型的门上设置\"户型门\"项目参数并打钩!");
                Parameter apartmentTypeParam = door.LookupParameter("所属户型");
                if (apartmentTypeParam == null)
                    sb.AppendLine((++num).ToString() + "、请在户型的门上设置\"所属户型\"项目参数!");
                Parameter apartmentTypeIdParam = door.LookupParameter("所属户型ID");
                if (apartmentTypeIdParam == null)
                    sb.AppendLine((++num).ToString() + "、请在户型的门上设置\"所属户型ID\"项目参数!");
            }
            // Matches levels whose name contains any of the three keywords.
            List<Level> levels = new FilteredElementCollector(Doc).OfClass(typeof(Level)).OfCategory(BuiltInCategory.OST_Levels).Cast<Level>().Where(x => x.Name.Contains("屋顶")
                          || x.Name.Contains("屋面") || x.Name.Contains("机房")).ToList();
            if (levels.Count < 1)
                sb.AppendLine((++num).ToString() + "、请设置屋顶层或者屋面层或者机房层所在标高");
            // An empty builder means every check passed.
            if (!(sb.Length > 0))
            {
                sb.AppendLine("给排水系统不漏缺信息!");
                sb.AppendLine("建筑模型已经提供了:");
                int num1 = 0;
                sb.AppendLine((++num1).ToString() + "、户型门 项目参数");
                sb.AppendLine((++num1).ToString() + "、户型信息 项目参数");
                sb.AppendLine((++num1).ToString() + "、户型ID 项目参数");
                sb.AppendLine((++num1).ToString() + "、单元信息 项目参数");
                sb.AppendLine((++num1).ToString() + "、存在管井区域");
                sb.AppendLine((++num1).ToString() + "、设置了屋顶层或者屋面层或者机房层所在标高");
            }
            TaskDialog taskD = new TaskDialog("提示");
            taskD.MainContent = sb.ToString();
            taskD.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "确定");
            taskD.Show();
            // Returns Succeeded whether or not problems were found.
            return Result.Succeeded;
        }
    }
}
