using System;
using ObnoRex.RevitCommon.LogHelper;

namespace ObnoRex.RevitCommon.Global
{
    public static class Global
    {
        /// <summary>
        /// The RevitStore folder, where the products keep the files they hand to one another (baseMapDataInfo.xml,
        /// the route map). The setting OBNOREX_REVITSTORE points it at this machine; else the fixed
        /// D:\OBNOREX\示例住宅单体-建筑\2018\RevitStore\ folder. All products share it.
        /// </summary>
        public static string GetDFRevitStorePath(SoftWareType softWareType) =>
            Environment.GetEnvironmentVariable("OBNOREX_REVITSTORE") ?? @"D:\OBNOREX\示例住宅单体-建筑\2018\RevitStore\";
    }
}
