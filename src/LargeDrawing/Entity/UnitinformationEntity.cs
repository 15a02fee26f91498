/*
 * Describes a residential unit as a tree of nodes. Each node has a name, a map from a unit-type
 * key to that type's rooms, one plan view shared by the unit, and child nodes of the same type. A
 * node can be built empty and filled later, or built from a name, a map and a view, with children
 * added afterwards to ChildDatas.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.LargeDrawing.datas;
using ObnoRex.ResidentialWaterMonomer.LargeDrawing.Entity;
using ObnoRex.ResidentialWaterMonomer.LargeDrawing.lineji为集合;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Common;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Expansion_Module;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Function_Module;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.Utility.FamilyUtility;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.DrawTitle._04CreateCurve;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.LargeDrawing.Entity
{
   public class UnitinformationEntity
    {
        /// <summary>
        /// 单元名称
        /// </summary>
        public string Nmae { set; get; }
        /// <summary>
        /// 单元信息
        /// </summary>
        public Dictionary<string, List<Room>> UnitType_Rooms = new Dictionary<string, List<Room>> ();
        /// <summary>
        /// 单元的子单元信息
        /// </summary>
        public List<UnitinformationEntity> ChildDatas { get; set; } = new List<UnitinformationEntity>();
        /// <summary>
        /// 此单元共同拥有的视图
        /// </summary>
        public ViewPlan ViewPlan { set; get; }
        /// <summary>
        /// The given dictionary replaces the empty one from the field initializer, so passing null
        /// leaves UnitType_Rooms null. ChildDatas still starts as an empty list.
        /// </summary>
        public UnitinformationEntity(string nmae, Dictionary<string, List<Room>> unitType_Rooms, ViewPlan viewPlan)
        {
            Nmae = nmae;
            UnitType_Rooms = unitType_Rooms;
            ViewPlan = viewPlan;
        }

        /// <summary>
        /// Keeps the empty dictionary and empty child list from the initializers, while Nmae and
        /// ViewPlan stay null.
        /// </summary>
        public UnitinformationEntity()
        {
        }
    }
}
