// Stand-in for the Revit API (Autodesk.Revit.DB): BuiltInCategory, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Categories; the value of each is the id of its Category.</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_DetailComponents = -2000100,
        OST_Doors = -2000101,
        OST_ElectricalEquipment = -2001040, // Revit's own value, which CreateInstanceTest compares with
        OST_FireAlarmDevices = -2000103,
        OST_FireProtection = -2000104,
        OST_Floors = -2000105,
        OST_GenericAnnotation = -2000106,
        OST_GenericModel = -2000107,
        OST_Grids = -2000108,
        OST_Levels = -2000109,
        OST_Lines = -2000110,
        OST_MechanicalEquipment = -2000111,
        OST_PipeAccessory = -2000112,
        OST_PipeCurves = -2000113,
        OST_PipeFitting = -2000114,
        OST_PipeTags = -2000115,
        OST_Pipes = -2000116,
        OST_PipingSystem = -2000117,
        OST_PlumbingFixtures = -2000118,
        OST_Rooms = -2000119,
        OST_SpecialityEquipment = -2000120,
        OST_Sprinklers = -2000121,
        OST_Stairs = -2000122,
        OST_Tags = -2000123,
        OST_TitleBlocks = -2000124,
        OST_Views = -2000125,
        OST_Walls = -2000126,
        OST_Windows = -2000127,
        OST_ProjectInformation = -2000128,
        OST_TextNotes = -2000129,
        OST_StairsRuns = -2002001,
        OST_RoomSeparationLines = -2002002,
        OST_FlexPipeCurves = -2011001    ,        OST_IOSModelGroups = -2008001,        OST_Dimensions = -2008002,        OST_Sheets = -2009002,        OST_Viewports = -2009003}
}





