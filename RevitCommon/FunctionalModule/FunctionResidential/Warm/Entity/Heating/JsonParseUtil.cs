using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Entity.Heating
{
    public static class JsonParseUtil
    {
        /// <summary>The items of a JSON array, as text.</summary>
        public static List<string> ParseJsonArray(string json) => JArray.Parse(json).Select(t => (string)t).ToList();
    }
}
