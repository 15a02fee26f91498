/*
 * Part of a Revit command class run in manual transaction mode, holding a static shared document
 * reference and a one-element built-in category array.
 */
namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    using System.Windows.Controls;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using ObnoRex.ResidentialWaterMonomer;
    using ObnoRex.ResidentialWaterMonomer.FireHydrant;
    using ObnoRex.ResidentialWaterMonomer.FireHydrant.model;
    using ObnoRex.ResidentialWaterMonomer.FireHydrant.winform;
    using ObnoRex.RevitCommon.Command;
    using ObnoRex.RevitCommon.Extension;

    [Transaction(TransactionMode.Manual)]
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// Static, so every instance reads the last document assigned here, and it is null until
        /// something assigns it.
        /// </summary>
        public static Autodesk.Revit.DB.Document document;
        /// <summary>
        /// Holds only the walls category.
        /// </summary>
        BuiltInCategory[] winAndDoorsBuiltIns = new BuiltInCategory[1]
        {
            BuiltInCategory.OST_Walls
        }; 
    }
}
