/*
 * Wraps the Pathfinder portal calls for connecting, running and stopping spectral imaging
 * acquisitions, reading and setting parameters, saving map files and saving or restoring project
 * settings. Most calls return an integer status rather than throwing. The properties at the end
 * supply the status values and parameter codes those calls use. Dataset compares every status it
 * receives with NoError and passes codes such as SIXRes and ImageXRes as the iCode argument of
 * GetSIParameter and GetImageParameter.
 */
namespace Fenvaza.Pathfinder.Services.PortalSelectionService
{
    internal interface IPortalSelectionService
    {



        bool ConnectToPathfinder();
        /// <summary>
        /// Dataset treats an out value of 1 as an acquisition in progress.
        /// </summary>
        int SIAcqRunning(out int status);
        int StartSIAcq();
        int StopSIAcq();
        int RetrieveSIParameters();
        int SetSIParameter(int iCode, int iValue);
        int LoadSIParameters();

        int SetBaseName(string strName);
        int SaveMapFiles(string strDestinationFolderName);
        int GetCompletedAcqStatus(out int nAcquiring, out int nTerminationState, out int nHowTerminated);
        /// <summary>
        /// iCode is one of the code properties below, such as SINumFrames, SIXRes or SIYRes.
        /// </summary>
        int GetSIParameter(int iCode, out int pvalue);
        bool DisconnectFromPathfinder();
        int IsDetectorReady();
        /// <summary>
        /// Takes image codes such as ImageXRes or ImageYRes, separately from the spectral imaging
        /// codes.
        /// </summary>
        int GetImageParameter(int iCode, out int pvalue);

        int TEVB_CheckLicenseKey(int nLicenseKeyOption);

        void LogPortal(string strText, string strMemberName = "", string strFileName = "", int nLineNumber = 0);
        void LogCritical(string strText, string strMemberName = "", string strFileName = "", int nLineNumber = 0);

        int SaveProjectSettings(string strName);
        int GetSaveProjectSettingsStatus(out int pnStatus);
        int RestoreProjectSettings(string strName);

        int Error { get; }
        /// <summary>
        /// The status that means success for the integer-returning calls above.
        /// </summary>
        int NoError { get; }
        int SINumFrames { get; }
        int SIXRes { get; }
        int SIYRes { get; }
        int ImageXRes { get; }
        int ImageYRes { get; }
        int TerminationStateUnsuccessful { get; }
        int HowTerminatedAborted { get; }
        int SIOverlayMapsOnGrey { get; }
        int SaveProjectSettingsNotDone { get; }
        int SaveProjectSettingsDoneOK { get; }
        int SaveProjectSettingsDoneCancel { get; }
    }
}
