#region 标注归属关系说明
/*==================================
 * 文件名称：
 * ●●● BIM插件需求【必知必会：核心必备】
 * 
 * 相关概述：
 * 
 * 关系说明：
 * -----ObnoRex.ResidentialWaterMonomer.AutomaticLayout.Entity.ViewportEntity：【BIM工程师在项目模块】
 * 
 *==================================*/
#endregion

#region 引用命名
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using ObnoRex.ResidentialWaterMonomer.DAL;
#endregion



namespace ObnoRex.ResidentialWaterMonomer.AutomaticLayout.Entity
{
    /// <summary>
    /// 【功能描述：视口实体】
    /// ☆☆兼容2016,2017☆☆
    /// </summary>
    public class ViewportEntity
    {
        /// <summary>
        /// 视口ID
        /// </summary>
        public ElementId id { get; set; }
        /// <summary>
        /// 视口Name
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public FamilySymbol FamilySymbol { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        public double Lenght { get; set; }
        /// <summary>
        /// 宽
        /// </summary>
        public double Widht { get; set; }
        /// <summary>
        /// 布置是否成功
        /// </summary>
        public bool isok { get; set; } = false;
        /// <summary>
        /// 视口类型
        /// </summary>
        public String Type { get; set; }

        /// <summary>
        /// Entries nested under this viewport. The field starts as an empty list, but the full
        /// constructor replaces it with the caller's reference, which may be null. Entries are
        /// shared rather than copied, so later changes by the caller show up here.
        /// </summary>
        public List<ViewportEntity> ids = new List<ViewportEntity>();


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="familySymbol"></param>
        /// <param name="lenght"></param>
        /// <param name="widht"></param>
        /// <param name="isok"></param>
        /// <param name="type"></param>
        /// <param name="ids"></param>
        public ViewportEntity(ElementId id, string name, FamilySymbol familySymbol, double lenght, double widht, bool isok, string type, List<ViewportEntity> ids)
        {
            // Assignments are stored exactly as given, with no validation. A zero or negative
            // length or width, a null id or a null symbol is accepted without complaint.
            this.id = id;
            this.name = name;
            FamilySymbol = familySymbol;
            Lenght = lenght;
            Widht = widht;
            // Overrides the false default, so a caller can mark placement as already successful at
            // construction.
            this.isok = isok;
            Type = type;
            // This replaces the initial empty list, and it also leaves no guard against the
            // caller's own list.
            this.ids = ids;
        }

        
        /// <summary>
        /// 构造函数
        /// </summary>
        public ViewportEntity()
        {
        }
    }
}
