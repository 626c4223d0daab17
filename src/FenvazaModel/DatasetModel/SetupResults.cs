using System;
using Fenvaza.Interface.v1.Dataset;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel
{
    /// <summary>
    /// Parameters needed to setup the dataset.
    /// </summary>
    public class SetupResults : ISetupResults
    {
        /// <summary>
        /// Horizontal width of the field of view in meters. Mandatory if UseSystemImageHorizontalFieldWidth is false.
        /// </summary>
        public Nullable<double> ImageHorizontalFieldWidthMeters { get; set; }

        /// <summary>
        /// When true, the implementation should use its value instead of ImageHorizontalFieldWidthMeters.
        /// </summary>
        public bool UseSystemImageHorizontalFieldWidth { get; } = true;

        /// <summary>
        /// Hocizontal resolution in pixels.
        /// </summary>
        public Nullable<int> ResolutionWidth { get; set; }
        /// <summary>
        /// Vertical resolution in pixels.
        /// </summary>
        public Nullable<int> ResolutionHeight { get; set; }
    }
}
