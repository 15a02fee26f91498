using System;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>The text shown to the user for an enum member.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RemarkAttribute : Attribute
    {
        public RemarkAttribute(string remark) { Remark = remark; }

        public string Remark { get; }
    }
}
