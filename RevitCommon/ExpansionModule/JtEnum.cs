using System;
using System.Reflection;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtEnum
    {
        /// <summary>The member's Remark text, or its name when it has none.</summary>
        public static string GetRemark(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<RemarkAttribute>()?.Remark ?? value.ToString();
        }
    }
}
