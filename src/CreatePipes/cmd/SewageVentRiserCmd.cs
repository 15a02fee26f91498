using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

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

        /// <summary>
        /// The risers of a house type: the wet rooms of the selected dwelling (found by its entrance door) on every
        /// floor the house type has among the given unit types, then the risers of all of them (stored on the rooms).
        /// </summary>
        public void SewageRiserList(List<Room> rooms, FamilyInstance door, List<UnitTypeSum> unitTypeSums, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            var sum = door == null ? null : unitTypeSums.FirstOrDefault(s => s.unitTypes.Any(u => u.door != null && u.door.Id == door.Id));
            var allRooms = sum == null ? new List<Room>(rooms) : sum.unitTypes.SelectMany(u => u.rooms).ToList();
            MainMethodOfSewageRiser(allRooms, false, false, out catchMessage, out userMessage, out _, true);
        }

        /// <summary>
        /// Creates the sewage riser of each wet room (kitchen but 西厨, bathroom, balcony) through the room's storey:
        /// a vertical pipe 300 mm in from the room's far corner (largest x and y), of the sewage system ("污水") and
        /// the "PVC-U" pipe type (else the first), dn110, or dn160 when isIncreaseDiameter; with isNeed a dn75 vent
        /// riser ("通气") stands 200 mm beside it. With isStore the ids go to the room's "RoomPipingInformation".
        /// </summary>
        public void MainMethodOfSewageRiser(List<Room> rooms, bool isIncreaseDiameter, bool isNeed, out StringBuilder catchMessage, out StringBuilder userMessage, out List<Element> elements, bool isStore)
        {
            catchMessage = errorMessage = new StringBuilder();
            userMessage = this.userMessage = new StringBuilder();
            elements = new List<Element>();
            if (rooms == null || rooms.Count == 0) return;
            Document doc = rooms[0].Document;
            var pipeType = WaterPipe.GetMEPCurveTypeByName(doc, "管道类型", "PVC-U") ?? WaterPipe.GetMEPCurveTypeByName(doc, "管道类型");
            var sewage = WaterPipe.GetMepSystemTypeByName(doc, "污水");
            var vent = WaterPipe.GetMepSystemTypeByName(doc, "通气");
            if (pipeType == null || sewage == null || (isNeed && vent == null))
            {
                catchMessage.AppendLine("没有找到污水立管的管道类型或系统类型(PVC-U, 污水, 通气)");
                userMessage.AppendLine("没有找到污水立管的管道类型或系统类型(PVC-U, 污水, 通气)");
                return;
            }
            using (Transaction transaction = new Transaction(doc, "创建污水立管"))
            {
                transaction.Start();
                foreach (Room room in rooms)
                {
                    if (!(room.Name.Contains("卫") || room.Name.Contains("阳台") || (room.Name.Contains("厨") && !room.Name.Contains("西厨")))) continue;
                    var box = room.get_BoundingBox(null);
                    var level = doc.GetElement(room.LevelId) as Level;
                    if (box == null || level == null)
                    {
                        catchMessage.AppendLine("房间没有边界或标高" + room.Id);
                        continue;
                    }
                    double inset = 300 / 304.8, bottom = level.Elevation, top = level.Elevation + room.UnboundedHeight;
                    var riser = WaterPipe.CreatePipe(doc, sewage, pipeType, level, new XYZ(box.Max.X - inset, box.Max.Y - inset, bottom), new XYZ(box.Max.X - inset, box.Max.Y - inset, top), (isIncreaseDiameter ? 160 : 110) / 304.8);
                    elements.Add(riser);
                    Pipe ventPipe = null;
                    if (isNeed)
                    {
                        double x = box.Max.X - inset - 200 / 304.8;
                        ventPipe = WaterPipe.CreatePipe(doc, vent, pipeType, level, new XYZ(x, box.Max.Y - inset, bottom), new XYZ(x, box.Max.Y - inset, top), 75 / 304.8);
                        elements.Add(ventPipe);
                    }
                    if (isStore)
                    {
                        var datas = new List<ModelData> { new ModelData { ParameterName = "pipeId", DateToStore = riser.Id.IntegerValue.ToString(), SimpleType = ObnoRex.RevitCommon.Entity.RevitEnum.SimpleType.String } };
                        if (ventPipe != null)
                            datas.Add(new ModelData { ParameterName = "ventilationId", DateToStore = ventPipe.Id.IntegerValue.ToString(), SimpleType = ObnoRex.RevitCommon.Entity.RevitEnum.SimpleType.String });
                        JtExtensibleStorage.SetStoreDataEnitys(doc, room, datas, new StoreDataSetting { EntityName = "RoomPipingInformation" });
                    }
                }
                transaction.Commit();
            }
        }
    }
}
