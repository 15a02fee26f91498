/*
 * Startup hook for a Revit add-in built on YjExtApplication. On start it adds a program subfolder
 * to the environment search paths. It reports the folder that holds the running assembly as the
 * app's DLL location.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitApplication;
using ObnoRex.ResidentialWaterMonomer.DataBase;
using ObnoRex.RevitApplication.Entity;
using ObnoRex.Wrap;
using System.Reflection;
using System.IO;
using ObnoRex.RevitApplication.Util;

namespace ObnoRex.ResidentialWaterMonomer.AppStart
{
    public class DFAppStart : YjExtApplication
    {
        public override void DoStart(UIControlledApplication application)
        {
            SysPathUtil.AddEnvironmentPaths(new List<string>() { BPath.ProgramPath + @"\cadwall\cad64" });
        }

        protected override String GetAppDllLocation()
        {
            var appDll = Assembly.GetExecutingAssembly().Location;
            // GetParent drops the file name from the assembly path, which leaves the assembly's
            // own directory.
            var parent = Directory.GetParent(appDll).FullName;
            return parent;
        }
    }
}
