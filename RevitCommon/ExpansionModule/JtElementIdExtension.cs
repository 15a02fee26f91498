/*
 * Declares a static class in the expansion-module namespace that has no members yet.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementIdExtension
    {
    }
}
