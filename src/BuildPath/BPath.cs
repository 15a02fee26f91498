/*
 * Exposes the folder holding the running assembly as ProgramPath. The path is rebuilt from
 * Assembly.Location on every access and the folder is created if missing, so callers can place
 * files beside the assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace ObnoRex.ResidentialWaterMonomer.BuildPath
{
    public static class BPath
    {
        public static String ProgramPath
        {
            get
            {
                var path = Assembly.GetExecutingAssembly().Location;
                var directory = Directory.GetParent(path).FullName;
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                return directory;
            }
        }
    }


}
