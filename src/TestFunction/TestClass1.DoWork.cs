/*
 * Draws the boundary curves of a fixed set of rooms as green detail curves in the document. DoWork
 * looks up thirteen rooms by hard-coded element IDs and passes them to GetRoomLineList to get a
 * curve list. It then shows a dialog and hands the curves to CreateDetailCurve.
 */
namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    using global::Autodesk.Revit.DB;
    using global::Autodesk.Revit.DB.Architecture;
    using global::Autodesk.Revit.UI;
    using System.Collections.Generic;
    using System.Text;

    public partial class TestClass1 : ObnoRex.RevitCommon.Command.YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            List<Room> roomList = new List<Room>();
            // The as cast yields null when the element with this ID is not a Room, so null entries
            // can reach GetRoomLineList.
            roomList.Add(Doc.GetElement(new ElementId(3461219)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3461225)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3461243)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3461245)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3461247)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3461249)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3461259)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3467757)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3467955)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3468162)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3468311)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3468459)) as Room);
            roomList.Add(Doc.GetElement(new ElementId(3468606)) as Room);
            // Both builders are assigned by GetRoomLineList through out parameters.
            StringBuilder ste;
            StringBuilder sta;

            //拿到所有房间的边线
            
            List<Curve> lineList = GetRoomLineList(Doc, roomList, 0.0, out ste, out sta);
            // TaskDialog.Show is modal, so the curves below are drawn only after the user closes
            // this dialog.
            TaskDialog.Show("a", "弹id");
            // Draws the collected curves in green (RGB 0, 255, 0), with "aa" as the name argument
            // and the two flags passed as given.
            global::ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.ElectricCreateClass.CreateDetailCurve(Doc, lineList, "aa", new Color(0, 255, 0), false, true);
            // Succeeded is returned regardless of how many rooms were found or curves drawn.
            return Result.Succeeded;
        }
    }
}
