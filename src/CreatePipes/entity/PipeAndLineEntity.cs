/*
 * Pairs a Revit plumbing pipe with a curve. The constructor stores both references as given, so
 * the curve is not read from the pipe's own location.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    public class PipeAndLineEntity
    {
        public PipeAndLineEntity()
        {
        }

        public PipeAndLineEntity(Pipe pipe, Curve pipeCurve)
        {
            Pipe = pipe;
            PipeCurve = pipeCurve;
        }

        //拉线
        public Pipe Pipe { get; set; }

        //管线
        public Curve PipeCurve { get; set; }


    }
}
