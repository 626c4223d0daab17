/*
 * Exposes a native 64-bit acquisition DLL to .NET as static P/Invoke declarations, with integer
 * codes for parameters and results, and wraps the connection in a reference count. Callers pass a
 * family's parameter codes to that family's Get/Set calls and check the int status most calls
 * return against NoError and Error. ConnectToPathfinder and DisconnectFromPathfinder share one
 * lock and one counter, so only the first connect and the last matching disconnect reach the
 * native Connect and Disconnect. LogPortal and LogCritical forward text, with the caller's member,
 * file and line, to the DLL's logging exports.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Fenvaza.Pathfinder.Services.PortalSelectionService.Portals
{
    /// <summary>
    /// Software wrapper for C-SAP Pathfinder v14 TEPortal64.dll.
    /// </summary>
    public class Portal_PF14
    {
        /// <summary>
        /// Path to the 64-bit Portal DLL
        /// </summary>
        public const string PORTAL_DLL_NAME = @"C:\Program Files (x86)\Thermo Scientific\Pathfinder\TE Portal\TEPortal64.dll";

        //
        // Retrieve/Change EDS parameters
        //
        #region Retrieve/Change EDS Parameters

        public const int EDSZeroCutoff = 1;
        /// <summary>
        /// The EDS codes sit in the low range (1 to 11), apart from the image codes from 100 and
        /// the SI codes from 200, so a code's hundreds digit shows its family; the gaps in this
        /// range are not defined here.
        /// </summary>
        public const int EDSTimeLimit = 3;
        public const int EDSVFSLimit = 4;
        public const int EDSMinROI = 5;
        public const int EDSMaxROI = 6;
        public const int EDSROICounts = 7;
        public const int EDSEnergyRange = 9;
        public const int EDSTimeConstant = 11;
        #endregion

        //
        // Change Image parameters
        //
        #region Retrieve/Change Image Parameters

        public const int ImageXRes = 100;
        /// <summary>
        /// Image codes start at 100, so they cannot collide with the EDS codes in the single-digit
        /// and low-teen range.
        /// </summary>
        public const int ImageYRes = 101;
        public const int ImageFrameTime = 102;
        public const int ImageNumFrames = 103;
        #endregion

        //
        // Change SI parameters
        //
        #region Retrieve/Change SI Parameters

        public const int SIXRes = 200;
        /// <summary>
        /// SI codes run from 200 to 213 in steps of one.
        /// </summary>
        public const int SIYRes = 201;
        public const int SIFrameTime = 202;
        public const int SINumFrames = 203;
        public const int SITermCountsPerPixel = 204;
        public const int SITermMapVFS = 205;
        public const int SITermMapElementNum = 206;
        public const int SITermMapElementLine = 207;
        public const int SIConcurrentVideo = 208;
        public const int SIEnableDrift = 209;
        public const int SIEnableExtSyncPulse = 210;
        public const int SIExtSyncPulseTimeUS = 211;
        public const int SIUseTemplate = 212;
        public const int SIOverlayMapsOnGrey = 213;
        #endregion

        //
        // Error Return values
        //
        #region Return Values

        public const int NoError = 0;
        /// <summary>
        /// Error is -1, and ConnectToPathfinder tests for this value only, so any other status from
        /// Connect counts as success there.
        /// </summary>
        public const int Error = -1;
        public const int True = 1;
        /// <summary>
        /// False and NoError share the value 0, so a 0 result means "no error" or "false" depending
        /// on which call produced it.
        /// </summary>
        public const int False = 0;

        /// <summary>
        /// Status values for the save-project-settings sequence: 0 not done yet, 1 finished, 2
        /// cancelled.
        /// </summary>
        public const int SaveProjectSettingsNotDone = 0;
        public const int SaveProjectSettingsDoneOK = 1;
        public const int SaveProjectSettingsDoneCancel = 2;

        /// <summary>
        /// In both termination sets, -1 stands for an undefined state, so -1 is not limited to
        /// Error in this class.
        /// </summary>
        public const int TerminationStateUndefined = -1;
        public const int TerminationStateSuccessful = 0;
        public const int TerminationStateUnsuccessful = 1;
        public const int TerminationStateSIFull = 2;

        /// <summary>
        /// A second set, separate from the termination state above, describing how an acquisition
        /// ended.
        /// </summary>
        public const int HowTerminatedUndefined = -1;
        public const int HowTerminatedStopped = 0;
        public const int HowTerminatedAborted = 1;
        public const int HowTerminatedNormally = 2;
        #endregion

        //
        // Static Routines
        //
        #region Static Routines

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Connect")]
        public static extern int Connect();

        /// <summary>
        /// Returns void, so a failed native disconnect cannot be seen here; within this class only
        /// DisconnectFromPathfinder calls it.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Disconnect")]
        public static extern void Disconnect();

        #endregion

        //
        // Error Handling Routines
        //
        #region Error Handling Routines              

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetLastError")]
        public static extern int GetLastError();

        /// <summary>
        /// The StringBuilder needs a capacity of at least nMaxSize before the call, because the
        /// native side writes the text into that buffer; ExactSpelling keeps the runtime from
        /// probing for A- or W-suffixed export names.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetErrorString", ExactSpelling = true)]
        public static extern int GetErrorString(
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder lpBuffer,
            int nMaxSize,
            int nErrorCode
        );
        #endregion

        //
        // Front End Routines
        //
        #region Front End Routines        

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSFrontEnd")]
        public static extern int EDSFrontEnd(int nFrontEnd);

        #endregion

        //
        // Diaplay Window Routines
        //
        #region Display Window Routines

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ProjectExplorerDisplay")]
        public static extern int DisplayProjectExplorer();

        #endregion

        //
        // DoAcquisitionProperties Dialog Box Routines
        //
        #region DoAcquisitionProperties Dialog Box Routines

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesDisplay")]
        public static extern int DisplayAcquisitionProperties();

        /// <summary>
        /// Returns an int status like the other dialog calls; what counts as valid is decided
        /// inside the DLL.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesValidate")]
        public static extern int ValidateAcquisitionProperties();

        #endregion

        //
        // Retrieve/Change EDS parameters
        //
        #region Retrieve/Change EDS Parameters

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetEDSParameter")]
        public static extern int GetEDSParameter(int iCode, out int pvalue);

        /// <summary>
        /// iCode takes one of the EDS codes above; the int return is a status, not the parameter
        /// value.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetEDSParameter")]
        public static extern int SetEDSParameter(int iCode, int iValue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadEDSParameters")]
        public static extern int LoadEDSParameters();
        #endregion

        //
        // Change Image parameters
        //
        #region Retrieve/Change Image Parameters

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetImageParameter")]
        public static extern int GetImageParameter(int iCode, out int pvalue);

        /// <summary>
        /// Takes the 100-range image codes; passing an EDS or SI code here leaves the outcome to
        /// the DLL.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetImageParameter")]
        public static extern int SetImageParameter(int iCode, int iValue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadImageParameters")]
        public static extern int LoadImageParameters();
        #endregion

        //
        // Change SI parameters
        //
        #region Retrieve/Change SI Parameters

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSIParameter")]
        public static extern int GetSIParameter(int iCode, out int pvalue);

        /// <summary>
        /// Takes the 200-range SI codes; GetSIParameter returns the current value through its out
        /// argument and its own return value as a status.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetSIParameter")]
        public static extern int SetSIParameter(int iCode, int iValue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadSIParameters")]
        public static extern int LoadSIParameters();
        #endregion

        //
        // Start/Stop/Pause/Continue/Abort Acquisition Routines
        //
        #region Start/Stop/Pause/Continue/Abort Acquisition

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartEDSAcq")]
        public static extern int StartEDSAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartSIAcq")]
        public static extern int StartSIAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartImageAcq")]
        public static extern int StartImageAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopEDSAcq")]
        public static extern int StopEDSAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopSIAcq")]
        public static extern int StopSIAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopImageAcq")]
        public static extern int StopImageAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseEDSAcq")]
        public static extern int PauseEDSAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseSIAcq")]
        public static extern int PauseSIAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseImageAcq")]
        public static extern int PauseImageAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContEDSAcq")]
        public static extern int ContEDSAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContSIAcq")]
        public static extern int ContSIAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContImageAcq")]
        public static extern int ContImageAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortEDSAcq")]
        public static extern int AbortEDSAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortSIAcq")]
        public static extern int AbortSIAcq();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortImageAcq")]
        public static extern int AbortImageAcq();

        /// <summary>
        /// The running flag comes back in status, while the return value reports whether the query
        /// itself worked, so both must be checked.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSAcqRunning")]
        public static extern int EDSAcqRunning(out int status);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SIAcqRunning")]
        public static extern int SIAcqRunning(out int status);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ImageAcqRunning")]
        public static extern int ImageAcqRunning(out int status);
        #endregion

        //
        // Retrieve Image
        //
        #region Retrieve Image

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageTiff", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int RetrieveGreyImageTiff
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strFileName
        );

        /// <summary>
        /// With CharSet.Ansi and LPStr, the path is converted to the system ANSI code page, so
        /// characters outside that code page do not reach the DLL as typed.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveMapsImageTiff", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int RetrieveMapsImageTiff
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strFileName
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageCSV", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int RetrieveGreyImageCSV
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strFileName
        );

        /// <summary>
        /// Takes a single ANSI name string under the same marshaling as the file-name calls above.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetBaseName", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int SetBaseName
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strName
        );
        #endregion

        //
        // Native MessageBox
        //
        #region Native MessageBox

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_DisplayMessageBox", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int DisplayMessageBox
        (
            [MarshalAs(UnmanagedType.LPStr)] String strMessage,
            int nType,
            out int pnMessageBoxReturnValue
        );
        #endregion

        //
        // Spectrum routines
        //
        #region Spectrum routines

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PutSpectrum")]
        public static extern int PutSpectrum();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSpectrum")]
        public static extern int GetSpectrum();

        /// <summary>
        /// Returns the value directly as a double, with no status code, so a failure cannot be told
        /// apart from a real reading.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetAccVoltage")]
        public static extern double SpectrumGetAccVoltage();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetTakeOff")]
        public static extern double SpectrumGetTakeOff();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetNumberChannels")]
        public static extern int SpectrumGetNumberChannels();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetChannelResolution")]
        public static extern int SpectrumGetChannelResolution();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetStartChannel")]
        public static extern int SpectrumGetStartChannel();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetLiveTime_ms")]
        public static extern int SpectrumGetLiveTime_ms();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetDeadTime_ms")]
        public static extern int SpectrumGetDeadTime_ms();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetCountRate")]
        public static extern int SpectrumGetCountRate();

        /// <summary>
        /// The int array is pinned and filled in place; SizeParamIndex = 1 ties its marshaled
        /// length to nMaxSize, so nMaxSize must not exceed pData.Length (for example a 4096-element
        /// array with nMaxSize 4096).
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetSpecData")]
        public static extern int SpectrumGetData
        (
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] pData,
            int nMaxSize
        );

        /// <summary>
        /// This and the other spectrum setters below return void, so their success has to be
        /// checked by reading the value back with the matching getter.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetAccVoltage")]
        public static extern void SpectrumSetAccVoltage
        (
            double dAccVoltage
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetTakeOff")]
        public static extern void SpectrumSetTakeOff
        (
            double dTakeOffAngle
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetNumberChannels")]
        public static extern void SpectrumSetNumberChannels
        (
            int lNumChannels
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetChannelResolution")]
        public static extern void SpectrumSetChannelResolution
        (
            int nEVPerChan
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetStartChannel")]
        public static extern void SpectrumSetStartChannel
        (
            int lStartChannel
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetLiveTime_ms")]
        public static extern void SpectrumSetLiveTime_ms
        (
            int lLiveTime
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetDeadTime_ms")]
        public static extern void SpectrumSetDeadTime_ms
        (
            int lDeadTime
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetCountRate")]
        public static extern void SpectrumSetCountRate
        (
            int lCountRate
        );

        /// <summary>
        /// Marked [In] only, so the array goes to native code and changes made there are not relied
        /// on; nMaxSize again sets the marshaled length.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetSpecData")]
        public static extern int SpectrumSetData
        (
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] pData,
            int nMaxSize
        );

        /// <summary>
        /// SizeParamIndex = 0 sizes all four arrays by lNumElements, so with 3 elements each array
        /// needs at least 3 slots; the first two arrays are inputs, and intensities and
        /// uncertainties are written back at matching indices.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNetIntensities")]
        public static extern int GetNetIntensities
        (
            int lNumElements,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpAtomicNumbers,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpXrayLines,
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpIntensities,
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpUncertainties
        );

        #endregion

        //
        // Retrieve Parameters
        //
        #region Retrieve Parameters

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveEDSParameters")]
        public static extern int RetrieveEDSParameters();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveImageParameters")]
        public static extern int RetrieveImageParameters();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveSIParameters")]
        public static extern int RetrieveSIParameters();
        #endregion

        //
        // Get Acquisiiton Hardware configuration (BNC input routines)
        //
        #region Get Acquisiiton Hardware configuration

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetActiveEDSFrontEnd")]
        public static extern int GetActiveEDSFrontEnd();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumFrontEnds")]
        public static extern int GetNumFrontEnds();
        #endregion

        //
        // Monitor Channel routines
        //
        #region Monitor Channel routines

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumMCSInputs")]
        public static extern int GetNumMCSInputs(out int pnNumInputs);

        /// <summary>
        /// fAcquire is an int, not a bool, so the DLL receives the raw 32-bit value the caller
        /// passes.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetupMCSInput", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int SetupMCSInput
        (
            int nInputNum,
            int fAcquire,
            [In, MarshalAs(UnmanagedType.LPStr)] String lpszName
        );
        #endregion

        //
        // Dead Time
        //
        #region Dead Time

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCurrentDeadTime")]
        public static extern int GetCurrentDeadTime(out int pnCurrentDeadTime);
        #endregion

        //
        // Detector Ready
        //
        #region Detector Ready

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_IsDetectorReady")]
        public static extern int IsDetectorReady();

        #endregion

        //
        // Overlay Grey Image
        //
        #region Overlay Grey Image

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageTIFF", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int RetrieveOverlayGreyImageTiff
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strFileName
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageLegendCSV", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int RetrieveOverlayGreyImageLegendCSV
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strFileName
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveSpectrum", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int SaveSpectrum
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strFileName
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettings", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int SaveProjectSettings
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strName
        );

        /// <summary>
        /// The progress value comes back through pnStatus, to be compared with the
        /// SaveProjectSettings constants; the return value is a separate call status.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSaveProjectSettingsStatus", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int GetSaveProjectSettingsStatus
        (
            out int pnStatus
        );

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettingsKill", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int SaveProjectSettingsKill();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RestoreProjectSettings", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int RestoreProjectSettings
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String strName
        );
        #endregion

        //
        // Diagnostic
        //
        #region Diagnostic

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogInfo", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int DoLogPortal
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String p8Text,
            [In, MarshalAs(UnmanagedType.LPStr)] String p8File,
            int nLine
        );

        /// <summary>
        /// Same signature as DoLogPortal but bound to the TEVB_LogError export; LogCritical below
        /// is the usual way to call it.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogError", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int DoLogCritical
        (
            [In, MarshalAs(UnmanagedType.LPStr)] String p8Text,
            [In, MarshalAs(UnmanagedType.LPStr)] String p8File,
            int nLine
        );
        #endregion

        #region Get Termination Status

        /// <summary>
        /// Three out values come back in one call; without ExactSpelling and with CharSet.Ansi, the
        /// runtime may also try the export name with an A suffix if the plain name is not found.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCompletedAcqStatus", CharSet = CharSet.Ansi)]
        public static extern int GetCompletedAcqStatus
        (
            out int nAcquiring,
            out int nTerminationState,
            out int nHowTerminated
        );
        #endregion

        #region Get User Data Path

        /// <summary>
        /// nBufferSizeBytes should match the StringBuilder's capacity, so the native side knows how
        /// much it may write before the string is copied back.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNSSUserDataPath", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int GetNSSUserDataPath
        (
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder lpszUserDataPath,
            int nBufferSizeBytes
        );
        #endregion

        #region Check Licensing

        /// <summary>
        /// The C# method keeps the export's full name, unlike the other wrappers, which drop the
        /// TEVB_ prefix.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_CheckLicenseKey", CharSet = CharSet.Ansi)]
        public static extern int TEVB_CheckLicenseKey
        (
            int nLicenseKeyOption
        );

        #endregion
        # region Save Map files

        /// <summary>
        /// Takes a destination folder name, passed as an ANSI string like the other file calls.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveMapFiles", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int SaveMapFiles
        (
           [In, MarshalAs(UnmanagedType.LPStr)] String strDestinationFolderName
        );

        #endregion

        /// Logging to pathfinder
        #region Logging
        public static void LogPortal(string strText, [System.Runtime.CompilerServices.CallerMemberName] string strMemberName = "", [System.Runtime.CompilerServices.CallerFilePath] string strFileName = "", [System.Runtime.CompilerServices.CallerLineNumber] int nLineNumber = 0)
        {
            DoLogPortal(strText, strFileName + " : " + strMemberName, nLineNumber);
        }
        public static void LogCritical(string strText, [System.Runtime.CompilerServices.CallerMemberName] string strMemberName = "", [System.Runtime.CompilerServices.CallerFilePath] string strFileName = "", [System.Runtime.CompilerServices.CallerLineNumber] int nLineNumber = 0)
        {
            // Builds the same "file : member" string as LogPortal but sends it to the
            // error-logging export.
            DoLogCritical(strText, strFileName + " : " + strMemberName, nLineNumber);
        }
        #endregion

        /// <summary>
        /// Guards m_nNumConnections and serializes the native Connect and Disconnect calls made
        /// under it.
        /// </summary>
        private static readonly object objLock = new object();
        /// <summary>
        /// Counts successful ConnectToPathfinder calls not yet matched by a disconnect; 0 means the
        /// native connection is closed.
        /// </summary>
        private static int m_nNumConnections = 0;
        #region Connect / Disconnect Management

        /// <summary>
        /// Connect to Pathfinder.
        /// Returns true if succesfully connected.
        /// </summary>
        public static bool ConnectToPathfinder()
        {
            bool bRet = false;
            lock (objLock)
            {
                // Only the first caller reaches the DLL; a failed attempt leaves the count at 0,
                // so the next call tries again.
                if (m_nNumConnections == 0)
                {
                    int nRet = TryConnect();

                    if (nRet == Portal_PF14.Error)
                    {
                        LoggingService.Log.Error("ConnectToPathfinder - Error connecting");

                    }
                    else
                    {
                        LoggingService.Log.Info("ConnectToPathfinder - Success connecting");
                        // The count rises only after a connect that did not return Error, so a
                        // failure never leaves a phantom connection.
                        ++m_nNumConnections;
                        bRet = true;
                    }
                }
                else
                {
                    LoggingService.Log.Info("ConnectToPathfinder - already connected.");
                    // Later callers share the open connection; two connects give a count of 2 with
                    // one native Connect.
                    ++m_nNumConnections;
                    bRet = true;
                }
                LoggingService.Log.Info("ConnectToPathfinder - num connections = " + m_nNumConnections);
            }

            return bRet;
        }

        /// <summary>
        /// Calls Connect, logging any exception and returning Error in that case.
        /// </summary>
        private static int TryConnect()
        {
            // DllImport uses the absolute path in PORTAL_DLL_NAME, so a missing or misplaced DLL
            // shows up on this first native call as a load exception, which is caught below.
            try
            {
                return Portal_PF14.Connect();
            }
            catch (Exception e)
            {
                // The exception becomes Error, so ConnectToPathfinder treats it like any failed
                // native connect and logs it on the same path.
                LoggingService.Log.Error("Exception during pathfinder connection attempt", e);
                return Portal_PF14.Error;
            }
        }

        /// <summary>
        /// Disconnect from Pathfinder.
        /// Returns true if succesfully disconnected.
        /// </summary>
        public static bool DisconnectFromPathfinder()
        {
            bool bRet = false;
            lock (objLock)
            {
                // A disconnect with no open connection only logs and returns false; the count is
                // not pushed below zero.
                if (m_nNumConnections <= 0)
                {
                    LoggingService.Log.Error("DisconnectFromPathfinder - Error - m_nNumConnections = " + m_nNumConnections);
                }
                else if (m_nNumConnections == 1)
                {
                    // Reached only when this is the last outstanding connection; if Disconnect
                    // throws, the exception leaves the lock and the count stays at 1.
                    Portal_PF14.Disconnect();


                    LoggingService.Log.Info("DisconnectFromPathfinder - Success disconnecting");

                    // Set to zero rather than decremented, so the next ConnectToPathfinder opens a
                    // new native connection.
                    m_nNumConnections = 0;


                    bRet = true;
                }
                else if (m_nNumConnections > 1)
                {
                    LoggingService.Log.Info("DisconnectFromPathfinder - decrementing number of connections, remaining connected.");
                    // With a count of 2, this leaves 1 and keeps the native connection open for
                    // the remaining caller.
                    --m_nNumConnections;
                    bRet = true;
                }
                LoggingService.Log.Info("DisconnectFromPathfinder - num connections = " + m_nNumConnections);
            }
            return bRet;
        }

        #endregion
    }
}
