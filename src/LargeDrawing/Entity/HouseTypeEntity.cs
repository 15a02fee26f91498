/*
 * Holds one house type as a short name, a detailed name and the Revit rooms that belong to it. It
 * is filled either through the three-argument constructor or through the property setters after
 * the empty constructor.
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
   public class HouseTypeEntity
    {
        /// <summary>
        /// 户型的名字
        /// </summary>
        public string houseName { set; get; }
        /// <summary>
        /// 户型的详细名称
        /// </summary>
        public string DetailedName { set; get; }
      
        /// <summary>
        /// 户型的房间
        /// </summary>
        public List< Room> rooms { set; get; }

        /// <summary>
        /// The rooms list is stored by reference, so later changes to the caller's list show
        /// through rooms, and a null argument is kept as null.
        /// </summary>
        public HouseTypeEntity(string houseName, string detailedName,  List<Room> rooms)
        {
            this.houseName = houseName;
            DetailedName = detailedName;
            this.rooms = rooms;
        }

        /// <summary>
        /// All three properties stay null until set, so callers should check rooms before iterating
        /// it.
        /// </summary>
        public HouseTypeEntity()
        {
        }
    }
}
