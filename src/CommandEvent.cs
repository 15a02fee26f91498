using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.ExternalEventHelper;

/// <summary>
/// The work of the hydrant-room programs: each entry point hands its command data here, and the
/// model is changed through the shared external event handler, as Revit runs it once the
/// command has returned.
/// </summary>
public static class CommandEvent
{
    /// <summary>
    /// Keeps the hydrants that exist in the hydrant rooms (drawn on the water plans) as the
    /// project's hydrant layout: SaveFireHydrantInfo stores them per level, then removes the drawn ones.
    /// </summary>
    public static Result Command_XHXF_5_9Event(ExternalCommandData commandData, ref string message)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        var save = new SaveFireHydrantInfo { Doc = doc, typeCmd = 1 };
        ExternalEventHandlerBase handler = new ExternalEventUtil(doc);
        handler.ExecutedDelegate = save.IsOk;
        handler.RegisterEvent();
        handler.TriggerExecute();
        return Result.Succeeded;
    }

    /// <summary>Lays the hydrants out: the work of AutoPlaceFireHydrantCmd on the active document (its window stores the layout).</summary>
    public static Result FireHydrantRoomArrangementEvent(ExternalCommandData commandData, ref string message) =>
        new ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd.AutoPlaceFireHydrantCmd().Execute(commandData, ref message, new ElementSet());
}
