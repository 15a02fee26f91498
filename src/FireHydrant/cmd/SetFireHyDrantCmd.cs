/*
 * Runs the fire hydrant information save step as an external command: DoWork hands the command's
 * document to a SaveFireHydrantInfo and calls IsOk on it.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Extensions.Electric.Route;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using System;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    [Transaction(TransactionMode.Manual)]
    public class SetFireHyDrantCmd : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                SaveFireHydrantInfo test = new SaveFireHydrantInfo();
                test.Doc = Doc;
                test.IsOk();
             
            }
            catch (Exception ex)
            {

                JtException.ShowExceptionMessage(ex);
            }
            // Succeeded is returned even after an exception, which is only shown to the user.
            return Result.Succeeded;

        }
    }
}
