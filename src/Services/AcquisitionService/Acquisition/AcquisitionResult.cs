/*
 * Holds one processed map from an acquisition: the converted and original image paths, plus the
 * element, detector, colour and acquisition settings read from the map's metadata file.
 */
using System.Drawing;

namespace Fenvaza.Pathfinder.Services.AcquisitionService.Acquisition
{
    public class AcquisitionResult
    {
        public string ImageFile { get; set; }

        public string OriginalImageFile { get; set; }
        
        public Color Color { get; set; }
        
        public string ElementName { get; set; }
        
        public string Detector { get; set; }
        
        public int NumberOfFrames { get; set; }
        
        public string QuantificationMode { get; set; }
        
        public double PixelSize { get; set; }
        
        public double Magnification { get; set; }
    }
}
