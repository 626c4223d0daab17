/*
 * A persisted description of one result channel. Dataset creates one per element name on the first
 * acquisition, and image results refer to it by Id.
 */
using Fenvaza.Interface.v1.Dataset;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel
{
    public class ChannelMetadata : IChannelMetadata
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
        public bool IsAdditive { get; set; } //Is this channel part of the compositeImage
        public Dictionary<string, object> Metadata { get; set; }
    }
}
