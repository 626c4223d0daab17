/*
 * Models one acquisition dataset whose setup status and project link are stored in the settings
 * service under the dataset's Id, so any Dataset object built with the same Id sees the same
 * state. Setup saves a project under the dataset Id, links to it and reads the output resolutions
 * from the portal service. Acquire needs a finished setup and a live connection. It restores that
 * project, runs the acquisition service and turns each returned image into an ImageResult filed
 * under a channel in Results. Stop asks the portal service whether an acquisition is running and
 * ends it if so. Change events for the setup, acquire and hint properties are raised from setters
 * and from connection changes so bound UI can re-query them.
 */
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.Dataset.AcquisitionReporter;
using Fenvaza.Interface.v1.Dataset.Results;
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.FenvazaModel.DatasetModel.AcquisitionReporterModel;
using Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel;
using Fenvaza.Pathfinder.Services;
using Fenvaza.Pathfinder.Services.AcquisitionService;
using Fenvaza.Pathfinder.Services.AcquisitionService.Acquisition;
using Fenvaza.Pathfinder.Services.ConnectionService;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.PortalSelectionService;
using Fenvaza.Pathfinder.Services.ProjectService;
using Fenvaza.Pathfinder.Services.SettingsService;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel
{
    public class Dataset : IDataset
    {
        /// <summary>
        /// Only wraps the Id. Nothing is written here; state is read from settings on each property
        /// access.
        /// </summary>
        public static Dataset GetExisting(Guid existingDatasetId)
        {
            return new Dataset(existingDatasetId);
        }

        /// <summary>
        /// Services are looked up on every access rather than cached.
        /// </summary>
        private IProjectService projectService => FenvazaServices.GetService<IProjectService>();

        private IPortalSelectionService portalSelectionService => FenvazaServices.GetService<IPortalSelectionService>();

        private IAcquisitionService acquisitionService => FenvazaServices.GetService<IAcquisitionService>();

        private ISettingsService settingsService => FenvazaServices.GetService<ISettingsService>();

        private IConnectionService ConnectionService => FenvazaServices.GetService<IConnectionService>();




        /// <summary>
        /// Returns a fresh default config when nothing is stored yet. That default is only
        /// persisted once a setter calls SetConfig. Every getter below rereads settings, and every
        /// setter does a read-modify-write of the whole config.
        /// </summary>
        private DatasetConfig GetConfig()
        {
            if (!settingsService.HasValue(Id.ToString()))
            {
                return new DatasetConfig();
            }

            return settingsService.GetValue<DatasetConfig>(Id.ToString());
        }

        private void SetConfig(DatasetConfig value)
        {
            settingsService.SetValue(Id.ToString(), value);
        }

        /// <summary>
        /// Shared with the acquisition service during Acquire, so progress and final state appear
        /// on this one object.
        /// </summary>
        public AcquisitionReporter AcquisitionReporter { get; } = new AcquisitionReporter();

        public Dataset()
        {
            // The chained assignment stores the new Guid in Id first, so the PathfinderProjectId
            // setter already writes its config under the new Id's key.
            PathfinderProjectId = this.Id = Guid.NewGuid();
            this.Results = new Results(Id);
            this.ConnectionService.IsConnectedChanged += ConnectionService_IsConnectedChanged;
        }

        /// <summary>
        /// Does not touch settings, so an existing dataset keeps its stored state.
        /// </summary>
        Dataset(Guid id)
        {
            this.Id = id;


            this.Results = new Results(Id);
            this.ConnectionService.IsConnectedChanged += ConnectionService_IsConnectedChanged;
        }

        /// <summary>
        /// A connection change can flip CanSetup, CanAcquire and SetupHint, so all three are
        /// re-announced. CanAcquireHint does not depend on the connection and is not raised here.
        /// </summary>
        private void ConnectionService_IsConnectedChanged(object sender, EventArgs e)
        {
            this.CanSetupChanged?.Invoke(this, EventArgs.Empty);
            this.CanAcquireChanged?.Invoke(this, EventArgs.Empty);
            this.SetupHintChanged?.Invoke(this, EventArgs.Empty);
        }

        public Guid Id { get; set; }


        /// <summary>
        /// Id of the project saved in Pathfinder that Acquire restores. Setup makes it equal to Id,
        /// and Clone points it at the source dataset's Id so the clone restores the source's saved
        /// project.
        /// </summary>
        Guid PathfinderProjectId
        {
            get
            {
                var config = GetConfig();

                return config.PathfinderProjectId;
            }
            set
            {
                var config = GetConfig();

                config.PathfinderProjectId = value;

                SetConfig(config);
            }
        }


        public event EventHandler StateChanged;
        public SetupState State
        {
            get
            {
                var config = GetConfig();

                return config.State;
            }

            // Listeners are notified only after the new state has been persisted.
            set
            {
                var config = GetConfig();

                config.State = value;

                SetConfig(config);

                this.StateChanged?.Invoke(this, EventArgs.Empty);
                this.CanSetupChanged?.Invoke(this, EventArgs.Empty);
                this.SetupHintChanged?.Invoke(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Kept separately from State. Acquire checks State, while CanAcquire and CanAcquireHint
        /// check IsSetup, and Reset changes only State.
        /// </summary>
        public bool IsSetup
        {
            get
            {
                var config = GetConfig();

                return config.IsSetup;
            }

            set
            {
                var config = GetConfig();

                config.IsSetup = value;

                SetConfig(config);

                this.CanAcquireChanged?.Invoke(this, EventArgs.Empty);
                this.CanAcquireHintChanged?.Invoke(this, EventArgs.Empty);
            }
        }




        public void Reset()
        {
            State = SetupState.NotSetup;
        }

        /// <summary>
        /// The reporter goes to Stopping before the portal query. If the query throws, it stays in
        /// Stopping.
        /// </summary>
        public void Stop()
        {
            this.AcquisitionReporter.AcquisitionState = AcquisitionState.Stopping;
            var error = portalSelectionService.SIAcqRunning(out int siAcqRunning);
            if (error != portalSelectionService.NoError)
            {
                throw new FenvazaException($"Error - could not initiate SIAcqRunning");
            }
            // A status of 1 means an acquisition is running. Any other value is treated as idle
            // and nothing is stopped.
            if (siAcqRunning != 1)//If not acquiring
            {
                Log.Info("Current dataset is not acquiring. Stop request was unsuccessful.");
                this.AcquisitionReporter.AcquisitionState = AcquisitionState.Idle;
            }
            else
            {
                Log.Info("Stopping SI Acquisition.");
                if (portalSelectionService.StopSIAcq() != portalSelectionService.NoError)
                {
                    throw new FenvazaException($"Error - could not stop SI");
                }
                Log.Info("SI Acquisition is stopped.");
                this.AcquisitionReporter.AcquisitionState = AcquisitionState.Stopped;
                this.AcquisitionReporter.Description = "Stopped";
            }
        }

        /// <summary>
        /// Setup first marks the dataset as not set up, so a failure partway through leaves it in
        /// that state. It then saves the project under Id, links to it and reads the resolutions.
        /// Only after all of this succeeds are IsSetup and State set. Any exception goes through
        /// Reset and is rethrown unchanged.
        /// </summary>
        public ISetupResults Setup()
        {
            try
            {
                State = SetupState.NotSetup;

                projectService.SaveProject(Id);

                // Skips an extra settings write when the link already points at this dataset.
                if (PathfinderProjectId != Id)
                {
                    PathfinderProjectId = Id;
                }

                var setupResults = GetSetupResults();

                IsSetup = true;
                State = SetupState.Setup;

                return setupResults;
            }
            catch(Exception)
            {
                Reset();
                throw;
            }
        }

        /// <summary>
        /// The portal parameters are refreshed before the resolutions are read, so the widths and
        /// heights come from the current setup.
        /// </summary>
        SetupResults GetSetupResults()
        {

            var setupResults = new SetupResults();

            //Refresh the parameters in the portal from the current setup , to be sure
            var error = portalSelectionService.RetrieveSIParameters();
            if (error != portalSelectionService.NoError)
            {
                throw new FenvazaException($"Error in retrieving Spectral Imaging parameters in Pathfinder");
            }

            setupResults.ResolutionWidth = GetSetupImageWidth();
            setupResults.ResolutionHeight = GetSetupImageHeight();

            return setupResults;
        }

        /// <summary>
        /// The spectral image and the averaged image can differ in size, so the larger value is
        /// taken; for example, 256 and 1024 give 1024. Any portal error throws before a value is
        /// returned.
        /// </summary>
        private int GetSetupImageWidth()
        {
            //Get the width that will cover all images created in a single acquisition
            var error = portalSelectionService.GetSIParameter(portalSelectionService.SIXRes, out int spectralImageXRes);
            if (error != portalSelectionService.NoError)
            {
                throw new FenvazaException($"Error in retrieving Spectral Imaging X-resolution");
            }
            error = portalSelectionService.GetImageParameter(portalSelectionService.ImageXRes, out int averaginWindowXRes);
            if (error != portalSelectionService.NoError)
            {
                throw new FenvazaException($"Error in retrieving averaged image X-resolution");
            }

            return Math.Max(spectralImageXRes, averaginWindowXRes);
        }

        /// <summary>
        /// The same rule as for the width is applied to the Y resolutions.
        /// </summary>
        private int GetSetupImageHeight()
        {
            //Get the height that will cover all images created in a single acquisition
            var error = portalSelectionService.GetSIParameter(portalSelectionService.SIYRes, out int spectralImageYRes);
            if (error != portalSelectionService.NoError)
            {
                throw new FenvazaException($"Error in retrieving Spectral Imaging Y-resolution");
            }
            error = portalSelectionService.GetImageParameter(portalSelectionService.ImageYRes, out int averaginWindowYRes);
            if (error != portalSelectionService.NoError)
            {
                throw new FenvazaException($"Error in retrieving averaged image Y-resolution");
            }

            return Math.Max(spectralImageYRes, averaginWindowYRes);
        }



        public bool CanSetup
        {
            get
            {
                return ConnectionService.IsConnected;
            }
        }

        public event EventHandler CanSetupChanged;


        /// <summary>
        /// The connection is checked first, so a disconnected dataset shows the connection hint
        /// whatever its setup status.
        /// </summary>
        public string SetupHint
        {
            get
            {
                if (!ConnectionService.IsConnected)
                {
                    return $"No connection to Pathfinder";
                }
                else
                {
                    if (IsSetup)
                    {
                        return $"Resetup to change acquisition";
                    }
                    else
                    {
                        return $"Setup Dataset to configure the acquisition";
                    }
                }
            }
        }

        public event EventHandler SetupHintChanged;



        /// <summary>
        /// Both preconditions throw before the try block, so a rejected call leaves the reporter
        /// unchanged. Returns the Ids of the new image results in the order the acquisition service
        /// returned them.
        /// </summary>
        public List<Guid> Acquire(IAcquisitionParameters acquisitionParameters)
        {
            if (State != SetupState.Setup)
            {
                throw new FenvazaException("Setup not yet run");
            }


            if (!ConnectionService.IsConnected)
            {
                throw new FenvazaException("Not connected to Pathfinder");
            }

            try
            {
                // The reporter must be assigned before the acquisition service runs so that its
                // progress updates land on this dataset.
                acquisitionService.Reporter = this.AcquisitionReporter;
                AcquisitionReporter.AcquisitionState = AcquisitionState.Starting;
                AcquisitionReporter.Description = "Restoring acquisition settings";
                // Restores the Pathfinder settings that Setup saved, so each acquisition runs with
                // the set-up configuration.
                projectService.RestoreProject(PathfinderProjectId);


                var acquisitionResults = acquisitionService.Acquire();







                var imageResultsIds = new List<Guid>();
                // The first acquisition defines the channels. Every later one must produce exactly
                // the same set of element names in both directions. For example, stored channels
                // Fe and O against new results Fe, O and Si fail the second check and throw before
                // any result is stored.
                if (Results.Channels.Any())
                {
                    //A channel list exists, so make sure the new acquisitions uses as source the same channels
                    if (!Results.Channels.All(channel => acquisitionResults.Results.Any(result => result.ElementName == channel.Name)) || !acquisitionResults.Results.All(result => Results.Channels.Any(channel => result.ElementName == channel.Name)))
                    {
                        throw new FenvazaException("Channel missmatch. Channels received in this acquisition are different from the previous acquisition");
                    }
                }
                else
                {
                    CreateChannels(acquisitionResults);
                }


                foreach (var result in acquisitionResults.Results)
                {


                    // The image is loaded only to read its size and is disposed once the metadata
                    // is built. Image.FromFile keeps the file locked while the image is alive.
                    Image img = Image.FromFile(result.ImageFile);

                    ImageResult imageResult = new ImageResult();
                    imageResult.Id = Guid.NewGuid();
                    // Every result of this call shares the same parameters object.
                    imageResult.AcquisitionParameters = acquisitionParameters;
                    imageResult.ImagePath = result.ImageFile;
                    imageResult.ExtraFiles = new List<ResultFile>()
                        {
                            new ResultFile()
                            {
                                Name = "Original Image",
                                File = result.OriginalImageFile,
                            }
                        };
                    imageResult.Metadata = new Dictionary<string, object>()
                        {
                            { "ImageName", result.ImageFile },
                            { "ImageWidth", img.Width },
                            { "ImageHeight", img.Height },
                            { "Detector" , result.Detector},
                            { "Magnification", result.Magnification},
                            { "NumberOfFrames", result.NumberOfFrames },
                            { "QuantificationMode", result.QuantificationMode },
                            { "PixelSize", result.PixelSize }
                        };
                    img.Dispose();


                    // Single throws if no channel or more than one channel has this name. Because
                    // CreateChannels makes one channel per result, two results with the same
                    // element name cause this to throw on a first acquisition.
                    imageResult.ChannelId = Results.Channels.Single(channel => channel.Name == result.ElementName).Id;

                    imageResultsIds.Add(imageResult.Id);

                    // Each call persists the whole result list and raises ImageResultAvailable.
                    // Results added earlier in the loop stay stored if a later one fails.
                    this.Results.AddNewResult(imageResult);
                }
                AcquisitionReporter.AcquisitionState = AcquisitionState.Idle;
                AcquisitionReporter.Description = "Acquired";
                return imageResultsIds;
            }
            catch (Exception exc)
            {
                Log.Error("Acquisition error", exc);
                AcquisitionReporter.AcquisitionState = AcquisitionState.Error;
                AcquisitionReporter.Description = "Error during acquisition";
                throw;
            }
        }



        /// <summary>
        /// Creates one channel per result, in result order, each with a new Id. Results from the
        /// "ElectronImage" detector are marked non-additive; all others are additive.
        /// </summary>
        void CreateChannels(AcquisitionResults acquisitionResults)
        {
            foreach (var result in acquisitionResults.Results)
            {
                var channel = new ChannelMetadata();
                channel.Id = Guid.NewGuid();
                channel.Color = result.Color;
                channel.Name = result.ElementName;
                channel.IsAdditive = result.Detector != "ElectronImage";

                this.Results.AddChannel(channel);
            }
        }


        /// <summary>
        /// Reads the spectral imaging frame count into a dictionary under "Frames", and throws if
        /// the portal reports an error.
        /// </summary>
        private Dictionary<string, object> GetExtraMetadata()
        {
            {
                var metadata = new Dictionary<string, object>();

                var error = portalSelectionService.GetSIParameter(portalSelectionService.SINumFrames, out int numberOfFrames);
                if (error != portalSelectionService.NoError)
                {
                    throw new FenvazaException($"Error - could not RetrieveSIParameter SINumFrames");
                }
                metadata.Add("Frames", numberOfFrames);

                return metadata;
            }
        }

        public bool CanAcquire
        {
            get
            {
                return IsSetup && ConnectionService.IsConnected;
            }
        }

        public event EventHandler CanAcquireChanged;

        /// <summary>
        /// Does not consider the connection; it returns an empty string whenever IsSetup is true.
        /// </summary>
        public string CanAcquireHint
        {
            get
            {
                if (!IsSetup)
                {
                    return $"Setup acquisition first";
                }
                else
                {
                    return "";
                }
            }
        }

        public event EventHandler CanAcquireHintChanged;

        IAcquisitionReporter IDataset.AcquisitionReporter
        {
            get => this.AcquisitionReporter;
        }

        IResults IDataset.Results
        {
            get => this.Results;
        }

        public Interface.v1.Dataset.Parameters.IDataSetParameters Parameters => null;

        public Results Results { get; }

        /// <summary>
        /// The public constructor gives the clone a new Id. The initializer then overwrites the
        /// project link with the source Id and copies the two setup flags into the clone's own
        /// config entry. Results are keyed by the new Id, so the clone starts with no channels or
        /// images.
        /// </summary>
        public Dataset Clone()
        {
            return new Dataset
            {
                PathfinderProjectId = this.Id,
                IsSetup = this.IsSetup,
                State = this.State
            };
        }
    }
}
