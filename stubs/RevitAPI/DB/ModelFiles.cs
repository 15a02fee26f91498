// Stand-in for the Revit API (Autodesk.Revit.DB): ModelFiles, helpers of the stand-in for finding element classes and files.
using System;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static class ModelFiles
    {
        /// <summary>Makes the element of the class the model file names (a class of this assembly).</summary>
        public static Element NewElement(string className)
        {
            var type = typeof(Element).Assembly.GetTypes().FirstOrDefault(t => typeof(Element).IsAssignableFrom(t) && !t.IsAbstract && (t.Name == className || t.FullName == className))
                ?? throw new FormatException("Unknown element class in model file: " + className);
            return (Element)Activator.CreateInstance(type, true);
        }

        /// <summary>A path as the add-in writes it (Windows separators) made usable on this machine.</summary>
        public static string Resolve(string path)
        {
            if (File.Exists(path)) return path;
            var unix = path.Replace('\\', '/');
            if (File.Exists(unix)) return unix;
            throw new FileNotFoundException("File not found: " + path, path);
        }
    }
}
