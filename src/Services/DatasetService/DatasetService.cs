/*
 * Hands out datasets only after checking that the portal is connected, the application is
 * authorized and the portal is licensed. Each of the three entry points runs that check first: one
 * makes an empty dataset, one loads an existing dataset by id and one returns a clone of an
 * existing dataset. The services are resolved from the registry on each access.
 */
using System;
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.FenvazaModel.DatasetModel;
using Fenvaza.Pathfinder.Services.ConnectionService;
using Fenvaza.Pathfinder.Services.LicenseService;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.TokenAuthorizationService;

namespace Fenvaza.Pathfinder.Services.DatasetService
{
    public class DatasetService : IDatasetService
    {
        private ILicenseService LicenseService => FenvazaServices.GetService<ILicenseService>();

        private ITokenAuthorizationService TokenAuthorizationService => FenvazaServices.GetService<ITokenAuthorizationService>();
        
        private IConnectionService ConnectionService => FenvazaServices.GetService<IConnectionService>();

        public IDataset CreateNewDataset()
        {
            Log.Info("Creating new dataset");
            
            VerifyThatDatasetCanBeCreated();

            return new Dataset();
        }

        public IDataset GetExistingDataset(Guid existingDatasetId)
        {
            Log.Info($"Getting previous dataset {existingDatasetId}");
            
            VerifyThatDatasetCanBeCreated();

            return Dataset.GetExisting(existingDatasetId);
        }

        public IDataset CreateNewDatasetBasedOnPreviousDataset(Guid existingDatasetId)
        {
            Log.Info($"Creating new dataset based on existing datased {existingDatasetId}");

            VerifyThatDatasetCanBeCreated();

            return Dataset.GetExisting(existingDatasetId).Clone();
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure throws, so a disconnected and
        /// unlicensed portal reports only the missing connection. Passing all three returns without
        /// side effects.
        /// </summary>
        public void VerifyThatDatasetCanBeCreated()
        {
            if (!ConnectionService.IsConnected)
                throw new FenvazaException("Not connected to Pathfinder");

            if (!TokenAuthorizationService.IsAuthorized)
                throw new FenvazaException("Application not authorized");

            if(!LicenseService.IsLicensed)
                throw new FenvazaException("Missing Pathfinder license");
        }
    }
}
