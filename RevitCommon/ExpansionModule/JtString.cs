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
    }
}
