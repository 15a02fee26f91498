// Stand-in for the Revit API (Autodesk.Revit.DB): FamilyInstanceReferenceType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum FamilyInstanceReferenceType { Left, CenterLeftRight, Right, Front, CenterFrontBack, Back, Bottom, CenterElevation, Top, NotAReference, StrongReference, WeakReference }
}

