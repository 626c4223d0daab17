/*
 * Mutable per-dataset record of channel metadata, setup flag and state, image results and a
 * Pathfinder project id; both lists start empty rather than null, so callers can add without
 * checks.
 */
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel;
using System;
using System.Collections.Generic;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel
{
    public class DatasetConfig
    {
        public List<ChannelMetadata> Channels { get; set; } = new List<ChannelMetadata>();
        public bool IsSetup { get; set; }
        public SetupState State { get; set; }
        public List<ImageResult> ImageResults { get; set; } = new List<ImageResult>();
        public Guid PathfinderProjectId { get; set; }
    }
}
