/*
 * Declares Relationship with two constants, lord equal to zero and times equal to one, so a
 * default-initialized Relationship is lord.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public enum Relationship{lord,times}
}
