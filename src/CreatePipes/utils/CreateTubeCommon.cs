/*
 * Declares a class with only an empty parameterless constructor and no state.
 */
using Autodesk.Revit.DB;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.utils
{
    /// <summary>
    /// 创建管子的共有方法类
    /// </summary>
    public class CreateTubeCommon
    {
        public CreateTubeCommon()
        {

        }
    }
}
