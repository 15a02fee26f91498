using System.Text;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtString
    {
        /// <summary>Appends a message as a line of its own (a builder's whole text is appended as is).</summary>
        public static StringBuilder AddLine(this StringBuilder builder, object message)
        {
            var text = message?.ToString() ?? "";
            builder.Append(text);
            if (!text.EndsWith("\n")) builder.AppendLine();
            return builder;
        }

        /// <summary>Whether the room name is a pipe shaft (管井).</summary>
        public static bool IsTubeWell(this string name) => name.Contains("管井");

        /// <summary>Whether the room name is an electrical room or shaft (电井, 强电, 弱电, 配电).</summary>
        public static bool IsElectricRooms(this string name) => name.Contains("电井") || name.Contains("强电") || name.Contains("弱电") || name.Contains("配电");

        /// <summary>Whether the room name is a lift (电梯, 梯井).</summary>
        public static bool IsElevator(this string name) => name.Contains("电梯") || name.Contains("梯井");

        /// <summary>Whether the room name is a stair (楼梯).</summary>
        public static bool IsStaircase(this string name) => name.Contains("楼梯");
    }
}
