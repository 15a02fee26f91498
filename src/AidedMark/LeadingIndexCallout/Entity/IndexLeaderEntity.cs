/*
 * Holds the data for one index leader callout: a list of Revit elements together with the drawing
 * name, discipline, component name, number, page and upper and lower text. The only constructor
 * sets all nine values at once.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.Interface;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.LeadingIndexCallout.Entity
{
    public class IndexLeaderEntity : NotificationObject
    {
        /// <summary>
        /// These empty-string defaults are always overwritten by the constructor, so passing null
        /// for an argument leaves that property null.
        /// </summary>
        public string TypeName { get; set; } = "";
        /// <summary>
        /// 管段集合
        /// </summary>
        public List<Element> elements = new List<Element>();
        /// <summary>
        /// 图纸名称
        /// </summary>
        public string MapName { get; set; } = "";
        /// <summary>
        /// 图纸专业
        /// </summary>
        public string MapPractice { get; set; } = "";
        /// <summary>
        /// 构建名称
        /// </summary>
        public string PracticeName { get; set; } = "";
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; } = "";
        /// <summary>
        /// 页码
        /// </summary>
        public string Page { get; set; } = "";
        /// <summary>
        /// 上方文本
        /// </summary>
        public string UpText { get; set; } = "";
        /// <summary>
        /// 下方文本
        /// </summary>
        public string DownText { get; set; } = "";

        public IndexLeaderEntity(string typeName, List<Element> elements, string mapName, string mapPractice, string practiceName, string number, string page, string upText, string downText)
        {
            TypeName = typeName;
            // Keeps a reference to the caller's list rather than a copy, so later changes to that
            // list also show through elements.
            this.elements = elements;
            MapName = mapName;
            MapPractice = mapPractice;
            PracticeName = practiceName;
            Number = number;
            Page = page;
            UpText = upText;
            DownText = downText;
        }
    }
}
