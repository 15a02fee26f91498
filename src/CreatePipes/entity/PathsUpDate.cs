/*
 * Pairs an integer index with a list of RoutPath entries to add; the index is not checked against
 * any collection here.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class PathsUpDate
    {
        public PathsUpDate()
        {
        }

        public PathsUpDate(int index, List<RoutPath> addPaths)
        {
            Index = index;
            AddPaths = addPaths;
        }

        public int Index { get; set; }

        public List<RoutPath> AddPaths { get; set; }
    }
}
