/*
 * Holds the current acquisition state and a status description for one dataset, and raises a
 * change event each time either one is assigned. Dataset hands this object to the acquisition
 * service, which can report progress through it. Dataset also sets it directly at the start, end
 * and failure of Acquire and Stop. The two estimated-time values are plain auto-properties.
 */
using Fenvaza.Interface.v1.Dataset.AcquisitionReporter;
using System;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel.AcquisitionReporterModel
{
    public class AcquisitionReporter : IAcquisitionReporter
    {
        private AcquisitionState acquisitionState;
        private string description;

        public AcquisitionState AcquisitionState
        {
            get
            {
                return this.acquisitionState;
            }

            // The event is raised on every assignment, even when the value does not change, and
            // only after the field is stored, so handlers read the new state.
            set
            {
                this.acquisitionState = value;
                this.StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler StateChanged;

        public TimeSpan EstimatedTime { get; set; }
        public event EventHandler EstimatedTimeChanged;
        public TimeSpan EstimatedTimeLeft { get; set; }
        public event EventHandler EstimatedTimeLeftChanged;

        public string Description 
        {
            get
            {
                return this.description;
            }
            // Like AcquisitionState, each assignment raises DescriptionChanged after the value is
            // stored.
            set
            {
                this.description = value;
                this.DescriptionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler DescriptionChanged;
    }
}
