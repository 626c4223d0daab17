/*
 * Collects the processed maps of one acquisition in the order they were added.
 */
using System.Collections.Generic;

namespace Fenvaza.Pathfinder.Services.AcquisitionService.Acquisition
{
    public class AcquisitionResults
    {
        public List<AcquisitionResult> Results = new List<AcquisitionResult>();
    }
}
