using System.Text;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtString
    {
        /// <summary>Appends a message as a line of its own (a builder's whole text is appended as is); an empty message adds nothing.</summary>
        public static StringBuilder AddLine(this StringBuilder builder, object message)
        {
            var text = message?.ToString() ?? "";
            if (text.Length == 0) return builder;
            builder.Append(text);
            if (!text.EndsWith("\n")) builder.AppendLine();
            return builder;
        }

        /// <summary>Whether a room name names a bathroom (it holds "卫").</summary>
        public static bool IsBathroom(this string roomName) => roomName.Contains("卫");

        /// <summary>Whether a room name names a balcony (it holds "阳台").</summary>
        public static bool IsBalcony(this string roomName) => roomName.Contains("阳台");

        /// <summary>Whether a room name names a kitchen (it holds "厨").</summary>
        public static bool IsKitchen(this string roomName) => roomName.Contains("厨");




    }
}


