/*
 * A settable container for an acquisition's integer X, Y and Z values and an input image file
 * path.
 */
using Fenvaza.Interface.v1.Dataset;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel
{
    public class AcquisitionParameters : IAcquisitionParameters
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public string InputImageFile { get; set; }
    }
}
