using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Sewage and vent risers of the wet rooms. Each room keeps the ids of its riser and vent pipe
    /// in the stored data entity "RoomPipingInformation" ("pipeId", "ventilationId").
    /// </summary>
    public class SewageVentRiserCmd
    {
        /// <summary>Messages of the last run (errors, and notes for the user).</summary>
        public StringBuilder errorMessage = new StringBuilder();
        public StringBuilder userMessage = new StringBuilder();

        /// <summary>The riser and vent pipe ids stored on a room (as strings; null when none is stored).</summary>
        public class RoomPipingInformation
        {
            public string pipeId { get; set; }
            public string ventilationId { get; set; }
        }

        /// <summary>Reads the room's stored riser information into the given object (left unchanged when nothing is stored).</summary>
        public static void RevitDateGet(Document Doc, ElementId elementId, RoomPipingInformation roomPipingInformation)
        {
            Element element = Doc.GetElement(elementId);
            List<ModelData> datas = element.GetStoreDataEnitys("RoomPipingInformation");
            foreach (var item in datas)
            {
                if (item.ParameterName.Equals("pipeId"))
                    roomPipingInformation.pipeId = item.DateToStore;
                if (item.ParameterName.Equals("ventilationId"))
                    roomPipingInformation.ventilationId = item.DateToStore;
            }
        }
    }
}
