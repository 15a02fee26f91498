namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    /// <summary>The reference planes a family instance has by its family template (left, right, front, back, top, bottom, centres).</summary>
    public enum SpecialReferenceType { Left, Right, Front, Back, Top, Bottom, CenterLeftRight, CenterFrontBack, CenterElevation }
}
