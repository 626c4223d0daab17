/*
 * Creates datasets, opens existing ones by Id, or creates a new dataset based on an existing one's
 * Id.
 */
using Fenvaza.Interface.v1.Dataset;
using System;

namespace Fenvaza.Pathfinder.Services.DatasetService
{
    public interface IDatasetService
    {
        IDataset CreateNewDataset();
        IDataset GetExistingDataset(Guid existingDatasetId);
        IDataset CreateNewDatasetBasedOnPreviousDataset(Guid existingDatasetId);
    }
}
