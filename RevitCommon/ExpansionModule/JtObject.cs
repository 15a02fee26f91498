namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtObject
    {
        /// <summary>The object as a T (null when it is not one).</summary>
        public static T CastTo<T>(this object obj) where T : class => obj as T;
    }
}
