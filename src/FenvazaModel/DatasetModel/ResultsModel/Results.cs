/*
 * Holds a dataset's channels and image results in the same settings entry, keyed by the dataset
 * Id, that Dataset uses for its own state. Every property read reloads that entry, so lists
 * returned by the getters are snapshots. The add methods read the list, append, write the whole
 * entry back and only then raise their events. Dictionary views are rebuilt from the current lists
 * on each access.
 */
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.Dataset.Results;
using Fenvaza.Pathfinder.Services;
using Fenvaza.Pathfinder.Services.SettingsService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel
{
    public class Results : IResults
    {
        private readonly Guid datasetId;

        private ISettingsService settingsService => FenvazaServices.GetService<ISettingsService>();

        public Results(Guid datasetId)
        {
            this.datasetId = datasetId;
        }

        /// <summary>
        /// Uses the same key and config type as Dataset.GetConfig. Because each write rereads the
        /// whole entry first, fields set by Dataset are carried over.
        /// </summary>
        private DatasetConfig GetConfig()
        {
            if (!settingsService.HasValue(datasetId.ToString()))
            {
                return new DatasetConfig();
            }

            return settingsService.GetValue<DatasetConfig>(datasetId.ToString());
        }

        private void SetConfig(DatasetConfig value)
        {
            settingsService.SetValue(datasetId.ToString(), value);
        }
        /// <summary>
        /// Each access rebuilds the Id list from the stored channels, in stored order.
        /// </summary>
        IEnumerable<Guid> IResults.ChannelList => this.ChannelList;

        public List<Guid> ChannelList => Channels.Select(channel => channel.Id).ToList();

        public event EventHandler ChannelListChanged;

        /// <summary>
        /// Only channels that already have images appear as keys, and images keep their stored
        /// order within each group.
        /// </summary>
        public Dictionary<Guid, IEnumerable<IImageResult>> ImageResultsByChannelId
        {
            get
            {
                Dictionary<Guid, IEnumerable<IImageResult>> imageResultsByChannelId = new Dictionary<Guid, IEnumerable<IImageResult>>();

                foreach (var channelId in ImageResults.GroupBy(imageResult => imageResult.ChannelId))
                {
                    imageResultsByChannelId.Add(channelId.Key, channelId);
                }

                return imageResultsByChannelId;
            }
        }

        public List<ChannelMetadata> Channels
        {
            get
            {
                var config = GetConfig();

                return config.Channels;
            }

            set
            {
                var config = GetConfig();

                config.Channels = value;

                SetConfig(config);
            }
        }

        /// <summary>
        /// Each read returns the stored list. Changes to it are persisted only by assigning it back
        /// through the setter, as AddNewResult does.
        /// </summary>
        public List<ImageResult> ImageResults
        {
            get
            {
                var config = GetConfig();

                return config.ImageResults;
            }

            set
            {
                var config = GetConfig();

                config.ImageResults = value;

                SetConfig(config);
            }
        }

        /// <summary>
        /// Dictionary.Add throws if two stored channels share an Id.
        /// </summary>
        Dictionary<Guid, IChannelMetadata> IResults.ChannelMetadaByChannelId
        {
            get
            {
                Dictionary<Guid, IChannelMetadata> channelMetadataById = new Dictionary<Guid, IChannelMetadata>();

                foreach (var channelMetadata in Channels)
                {
                    channelMetadataById.Add(channelMetadata.Id, channelMetadata);
                }

                return channelMetadataById;
            }
        }

        /// <summary>
        /// Throws if no stored result, or more than one, has this Id.
        /// </summary>
        public IImageResult GetImageResult(Guid imageResultId)
        {
            return ImageResults.Single(imageResult => imageResult.Id == imageResultId);
        }


        public event EventHandler<IImageResult> ImageResultAvailable;

        /// <summary>
        /// The event fires after the result has been persisted, so handlers that reread
        /// ImageResults see it.
        /// </summary>
        public void AddNewResult(ImageResult imageResult)
        {
            var newList = this.ImageResults;
            newList.Add(imageResult);
            this.ImageResults = newList;

            this.ImageResultAvailable?.Invoke(this, imageResult);
        }

        /// <summary>
        /// The channel is stored before ChannelListChanged is raised, so handlers see the updated
        /// list.
        /// </summary>
        public void AddChannel(ChannelMetadata channelMetadata)
        {
            var newList = this.Channels;
            newList.Add(channelMetadata);
            this.Channels = newList;

            this.ChannelListChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
