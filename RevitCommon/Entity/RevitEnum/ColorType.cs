namespace ObnoRex.RevitCommon.Entity.RevitEnum
{
    public enum ColorType { Red, Green, Blue }
}
