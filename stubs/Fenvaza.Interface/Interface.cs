// Stand-in for the host application's interface assembly (Fenvaza.Interface), which the host hands
// to its plug-ins and which cannot be had here. It holds only the types that Fenvaza.Pathfinder uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using Fenvaza.Interface.v1.About;
using Fenvaza.Interface.v1.ApplicationLogger;
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.Dataset.AcquisitionReporter;
using Fenvaza.Interface.v1.Dataset.Parameters;
using Fenvaza.Interface.v1.Dataset.Results;
using Fenvaza.Interface.v1.HealthCheck;

namespace Fenvaza.Interface.v1
{
    /// <summary>The plug-in's entry point, created by the host.</summary>
    public interface IFenvaza : IDisposable
    {
        string IdentityToken { get; }
        bool VerifyAccessToken(string applicationAccessToken);
        bool IsQueuingSupported { get; }
        bool HasDatasetParameters { get; }
        bool IsDatasetCloningSupported { get; }
        IDataset CreateDataset();
        IDataset CreateDataset(Guid templateDatasetId);
        IDataset GetDataset(Guid datasetId);
        void SetApplicationLogger(IApplicationLogger applicationLogger);
        IHealthCheck HealthCheck { get; }
        IAbout About { get; }
    }
}

namespace Fenvaza.Interface.v1.About
{
    public interface IAbout
    {
        Guid Id { get; }
        Version FenvazaVersion { get; }
        Version ApplicationVersion { get; }
        string FenvazaName { get; }
        string ApplicationName { get; }
        string[] DetectorModels { get; }
    }
}

namespace Fenvaza.Interface.v1.ApplicationLogger
{
    /// <summary>The host's log, handed to the plug-in.</summary>
    public interface IApplicationLogger
    {
        void Log(string message);
        void LogError(string message, Exception exception);
    }
}

namespace Fenvaza.Interface.v1.HealthCheck
{
    public enum HealthStatus { Connected, NotReady, NotLicensed }

    public interface IHealthCheck
    {
        HealthStatus Status { get; }
        event EventHandler StatusChanged;
        string Hint { get; }
        event EventHandler HintChanged;
    }
}

namespace Fenvaza.Interface.v1.Exceptions
{
    /// <summary>Raised by a plug-in for a refused or failed request.</summary>
    public class FenvazaException : Exception
    {
        public FenvazaException(string message) : base(message) { }
    }
}

namespace Fenvaza.Interface.v1.Dataset
{
    public enum SetupState { NotSetup, Setup }

    public interface IDataset
    {
        Guid Id { get; }
        SetupState State { get; }
        event EventHandler StateChanged;
        ISetupResults Setup();
        void Reset();
        bool CanSetup { get; }
        event EventHandler CanSetupChanged;
        string SetupHint { get; }
        event EventHandler SetupHintChanged;
        List<Guid> Acquire(IAcquisitionParameters acquisitionParameters);
        void Stop();
        bool CanAcquire { get; }
        event EventHandler CanAcquireChanged;
        string CanAcquireHint { get; }
        event EventHandler CanAcquireHintChanged;
        IAcquisitionReporter AcquisitionReporter { get; }
        IResults Results { get; }
        IDataSetParameters Parameters { get; }
    }

    public interface ISetupResults
    {
        double? ImageHorizontalFieldWidthMeters { get; }
        bool UseSystemImageHorizontalFieldWidth { get; }
        int? ResolutionWidth { get; }
        int? ResolutionHeight { get; }
    }

    public interface IAcquisitionParameters
    {
        int X { get; }
        int Y { get; }
        int Z { get; }
        string InputImageFile { get; }
    }

    public interface IChannelMetadata
    {
        Guid Id { get; }
        string Name { get; }
        Color Color { get; }
        bool IsAdditive { get; }
        Dictionary<string, object> Metadata { get; }
    }
}

namespace Fenvaza.Interface.v1.Dataset.Parameters
{
    public interface IDataSetParameters { }
}

namespace Fenvaza.Interface.v1.Dataset.AcquisitionReporter
{
    public enum AcquisitionState { Idle, Starting, Stopping, Stopped, Error }

    public interface IAcquisitionReporter
    {
        AcquisitionState AcquisitionState { get; }
        event EventHandler StateChanged;
        TimeSpan EstimatedTime { get; }
        event EventHandler EstimatedTimeChanged;
        TimeSpan EstimatedTimeLeft { get; }
        event EventHandler EstimatedTimeLeftChanged;
        string Description { get; }
        event EventHandler DescriptionChanged;
    }
}

namespace Fenvaza.Interface.v1.Dataset.Results
{
    public interface IResults
    {
        IEnumerable<Guid> ChannelList { get; }
        event EventHandler ChannelListChanged;
        Dictionary<Guid, IChannelMetadata> ChannelMetadaByChannelId { get; }
        Dictionary<Guid, IEnumerable<IImageResult>> ImageResultsByChannelId { get; }
        IImageResult GetImageResult(Guid imageResultId);
        event EventHandler<IImageResult> ImageResultAvailable;
    }

    public interface IImageResult
    {
        Guid Id { get; }
        Guid ChannelId { get; }
        string ImagePath { get; }
        IAcquisitionParameters AcquisitionParameters { get; }
        Dictionary<string, object> Metadata { get; }
        List<IResultFile> ExtraFiles { get; }
        string ResultHash { get; }
    }

    public interface IResultFile
    {
        string Name { get; }
        string File { get; }
    }
}
