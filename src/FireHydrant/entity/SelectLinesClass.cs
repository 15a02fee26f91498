/*
 * Bundles a set of picked lines with three tallies: how often the pick was repeated, how many of
 * the lines cross a fight line, and their total length. The constructor stores all four values as
 * given, so Lengths is never computed from Lines here and the caller must keep the two in
 * agreement.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.entity
{
    public class SelectLinesClass
    {
        /// <summary>
        /// 记录被挑选出来的线
        /// </summary>
        public List<Line> Lines { get; set; }

        /// <summary>
        /// 记录重复挑选线的数量
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// lines中有多少条与fight线有交叉
        /// </summary>
        public int FightCount { get; set; }
        /// <summary>
        /// 记录被挑选出来的线总长度
        /// </summary>
        public double Lengths { get; set; }

        public SelectLinesClass(List<Line> lines, int count, int fightCount, double lengths)
        {
            Lines = lines;
            Count = count;
            FightCount = fightCount;
            Lengths = lengths;
        }

        public SelectLinesClass()
        {
        }
    }
}
