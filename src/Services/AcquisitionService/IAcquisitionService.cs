/*
 * Runs one acquisition. Callers assign Reporter first so progress is reported, then call Acquire,
 * which returns the produced image results.
 */
using Fenvaza.Pathfinder.FenvazaModel.DatasetModel.AcquisitionReporterModel;
using Fenvaza.Pathfinder.Services.AcquisitionService.Acquisition;

namespace Fenvaza.Pathfinder.Services.AcquisitionService
{
    public interface IAcquisitionService
    {
        AcquisitionReporter Reporter { set; }
        AcquisitionResults Acquire();

        bool IsAcquiring { get; }
    }
}
