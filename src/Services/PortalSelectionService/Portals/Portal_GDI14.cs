/*
 * Declares P/Invoke bindings to a native portal library loaded from a fixed install path, along
 * with the integer codes its functions take and return, and a reference-counted connect/disconnect
 * pair. Parameter getters and setters take one of the EDS, Image or SI code constants. They report
 * status as the int return and pass values back through out parameters. ConnectToPathfinder and
 * DisconnectFromPathfinder share a static counter under one lock. Because of that counter, the
 * native Connect runs only when the count goes from zero to one, and the native Disconnect only
 * when it drops from one to zero.
 */
namespace Fenvaza.Pathfinder.Services.PortalSelectionService.Portals
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Every member is static and instances hold nothing, so the connection count below is shared
    /// by the whole process.
    /// </summary>
    public class Portal_GDI14
    {
        /// <summary>
        /// The library is loaded by this absolute path on the first call to any extern below, not
        /// when the class loads. If the file is missing or cannot be loaded, that first call throws
        /// instead of returning a code.
        /// </summary>
        public const string PORTAL_DLL_NAME = @"C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal64.dll";
        /// <summary>
        /// Guards every read and write of m_nNumConnections, so concurrent connect and disconnect
        /// calls see a consistent count.
        /// </summary>
        private static readonly object objLock = new object();
        /// <summary>
        /// Number of outstanding successful ConnectToPathfinder calls not yet matched by
        /// DisconnectFromPathfinder. Zero means the native Connect has not succeeded or has been
        /// undone by Disconnect.
        /// </summary>
        private static int m_nNumConnections;

        /// <summary>
        /// Codes in the 0–99 range passed as iCode to GetEDSParameter and SetEDSParameter.
        /// </summary>
        public const int EDSZeroCutoff = 1;
        public const int EDSTimeLimit = 3;
        public const int EDSVFSLimit = 4;
        public const int EDSMinROI = 5;
        public const int EDSMaxROI = 6;
        public const int EDSROICounts = 7;

        public const int EDSEnergyRange = 9;
        public const int EDSTimeConstant = 11;

        /// <summary>
        /// Codes passed as iCode to GetImageParameter and SetImageParameter.
        /// </summary>
        public const int ImageXRes = 100;
        public const int ImageYRes = 101;
        public const int ImageFrameTime = 102;
        public const int ImageNumFrames = 103;

        /// <summary>
        /// Codes passed as iCode to GetSIParameter and SetSIParameter.
        /// </summary>
        public const int SIXRes = 200;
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

        /// <summary>
        /// ConnectToPathfinder compares only against Error. Any other value returned by Connect,
        /// zero or positive, counts as a successful connection.
        /// </summary>
        public const int NoError = 0;
        public const int Error = -1;
        public const int True = 1;
        public const int False = 0;

        public const int SaveProjectSettingsNotDone = 0;
        public const int SaveProjectSettingsDoneOK = 1;

        public const int SaveProjectSettingsDoneCancel = 2;

        /// <summary>
        /// Both the TerminationState and HowTerminated groups use -1 for undefined, and their names
        /// match the out parameters of GetCompletedAcqStatus.
        /// </summary>
        public const int TerminationStateUndefined = -1;
        public const int TerminationStateSuccessful = 0;
        public const int TerminationStateUnsuccessful = 1;
        public const int TerminationStateSIFull = 2;
        public const int HowTerminatedUndefined = -1;
        public const int HowTerminatedStopped = 0;
        public const int HowTerminatedAborted = 1;
        public const int HowTerminatedNormally = 2;

        /// <summary>
        /// Call this through ConnectToPathfinder rather than directly, so the shared count stays in
        /// step with the native connection.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Connect")]
        public static extern int Connect();

        /// <summary>
        /// Returns no status. DisconnectFromPathfinder calls it only when the count is exactly one.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Disconnect")]
        public static extern void Disconnect();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetLastError")]
        public static extern int GetLastError();

        /// <summary>
        /// The StringBuilder is marshalled as an in/out ANSI buffer sized from its capacity. Give
        /// it a capacity of at least nMaxSize before the call so the native side has room to write.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetErrorString", ExactSpelling = true)]
        public static extern int GetErrorString([In][Out][MarshalAs(UnmanagedType.LPStr)] StringBuilder lpBuffer, int nMaxSize, int nErrorCode);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSFrontEnd")]
        public static extern int EDSFrontEnd(int nFrontEnd);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ProjectExplorerDisplay")]
        public static extern int DisplayProjectExplorer();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesDisplay")]
        public static extern int DisplayAcquisitionProperties();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesValidate")]
        public static extern int ValidateAcquisitionProperties();

        /// <summary>
        /// iCode should be one of the EDS constants. The parameter value comes back through pvalue,
        /// and the return is a status code, so check the return before using pvalue.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetEDSParameter")]
        public static extern int GetEDSParameter(int iCode, out int pvalue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetEDSParameter")]
        public static extern int SetEDSParameter(int iCode, int iValue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadEDSParameters")]
        public static extern int LoadEDSParameters();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetImageParameter")]
        public static extern int GetImageParameter(int iCode, out int pvalue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetImageParameter")]
        public static extern int SetImageParameter(int iCode, int iValue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadImageParameters")]
        public static extern int LoadImageParameters();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSIParameter")]
        public static extern int GetSIParameter(int iCode, out int pvalue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetSIParameter")]
        public static extern int SetSIParameter(int iCode, int iValue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadSIParameters")]
        public static extern int LoadSIParameters();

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
        /// The running flag arrives in status, separate from the int return, which reports whether
        /// the query itself worked.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSAcqRunning")]
        public static extern int EDSAcqRunning(out int status);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SIAcqRunning")]
        public static extern int SIAcqRunning(out int status);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ImageAcqRunning")]
        public static extern int ImageAcqRunning(out int status);

        /// <summary>
        /// The file name is converted to an ANSI string, so characters outside the system code page
        /// may not reach the native side intact. The same applies to every LPStr string parameter
        /// below.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageTiff", ExactSpelling = true)]
        public static extern int RetrieveGreyImageTiff([In][MarshalAs(UnmanagedType.LPStr)] string strFileName);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveMapsImageTiff", ExactSpelling = true)]
        public static extern int RetrieveMapsImageTiff([In][MarshalAs(UnmanagedType.LPStr)] string strFileName);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageCSV", ExactSpelling = true)]
        public static extern int RetrieveGreyImageCSV([In][MarshalAs(UnmanagedType.LPStr)] string strFileName);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetBaseName", ExactSpelling = true)]
        public static extern int SetBaseName([In][MarshalAs(UnmanagedType.LPStr)] string strName);

        /// <summary>
        /// The button the user picked comes back through pnMessageBoxReturnValue, while the return
        /// value is the call's own status.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_DisplayMessageBox", ExactSpelling = true)]
        public static extern int DisplayMessageBox([MarshalAs(UnmanagedType.LPStr)] string strMessage, int nType, out int pnMessageBoxReturnValue);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PutSpectrum")]
        public static extern int PutSpectrum();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSpectrum")]
        public static extern int GetSpectrum();

        /// <summary>
        /// The SpectrumGet functions return the value itself rather than a status code, so an error
        /// cannot be told apart from a real value here.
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
        /// The native side writes into the caller's own array. Allocate pData with at least
        /// nMaxSize elements and pass pData.Length as nMaxSize.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetSpecData")]
        public static extern int SpectrumGetData([In][Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] pData, int nMaxSize);

        /// <summary>
        /// The SpectrumSet functions return void, so these setters give no success or failure
        /// indication.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetAccVoltage")]
        public static extern void SpectrumSetAccVoltage(double dAccVoltage);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetTakeOff")]
        public static extern void SpectrumSetTakeOff(double dTakeOffAngle);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetNumberChannels")]
        public static extern void SpectrumSetNumberChannels(int lNumChannels);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetChannelResolution")]
        public static extern void SpectrumSetChannelResolution(int nEVPerChan);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetStartChannel")]
        public static extern void SpectrumSetStartChannel(int lStartChannel);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetLiveTime_ms")]
        public static extern void SpectrumSetLiveTime_ms(int lLiveTime);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetDeadTime_ms")]
        public static extern void SpectrumSetDeadTime_ms(int lDeadTime);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetCountRate")]
        public static extern void SpectrumSetCountRate(int lCountRate);

        /// <summary>
        /// pData is input only here, and nMaxSize gives how many of its elements are sent.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetSpecData")]
        public static extern int SpectrumSetData([In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] pData, int nMaxSize);

        /// <summary>
        /// All four arrays are parallel and have lNumElements entries. For example, with
        /// lNumElements 3, index i of lpAtomicNumbers and lpXrayLines selects one line, and the
        /// native side fills index i of lpIntensities and lpUncertainties for that line.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNetIntensities")]
        public static extern int GetNetIntensities(int lNumElements, [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpAtomicNumbers, [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpXrayLines, [In][Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpIntensities, [In][Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] lpUncertainties);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveEDSParameters")]
        public static extern int RetrieveEDSParameters();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveImageParameters")]
        public static extern int RetrieveImageParameters();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveSIParameters")]
        public static extern int RetrieveSIParameters();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetActiveEDSFrontEnd")]
        public static extern int GetActiveEDSFrontEnd();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumFrontEnds")]
        public static extern int GetNumFrontEnds();

        /// <summary>
        /// The count arrives in pnNumInputs, and the return is the call status.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumMCSInputs")]
        public static extern int GetNumMCSInputs(out int pnNumInputs);

        /// <summary>
        /// nInputNum selects which input is set up, fAcquire is passed as a plain int flag, and
        /// lpszName is sent as an ANSI string.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetupMCSInput", ExactSpelling = true)]
        public static extern int SetupMCSInput(int nInputNum, int fAcquire, [In][MarshalAs(UnmanagedType.LPStr)] string lpszName);

        /// <summary>
        /// Like the other out-parameter queries, the dead time comes back through
        /// pnCurrentDeadTime, not the return value.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCurrentDeadTime")]
        public static extern int GetCurrentDeadTime(out int pnCurrentDeadTime);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_IsDetectorReady")]
        public static extern int IsDetectorReady();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageTIFF", ExactSpelling = true)]
        public static extern int RetrieveOverlayGreyImageTiff([In][MarshalAs(UnmanagedType.LPStr)] string strFileName);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageLegendCSV", ExactSpelling = true)]
        public static extern int RetrieveOverlayGreyImageLegendCSV([In][MarshalAs(UnmanagedType.LPStr)] string strFileName);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveSpectrum", ExactSpelling = true)]
        public static extern int SaveSpectrum([In][MarshalAs(UnmanagedType.LPStr)] string strFileName);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettings", ExactSpelling = true)]
        public static extern int SaveProjectSettings([In][MarshalAs(UnmanagedType.LPStr)] string strName);

        /// <summary>
        /// The status arrives through pnStatus and is separate from the returned call status.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSaveProjectSettingsStatus", ExactSpelling = true)]
        public static extern int GetSaveProjectSettingsStatus(out int pnStatus);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettingsKill", ExactSpelling = true)]
        public static extern int SaveProjectSettingsKill();

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RestoreProjectSettings", ExactSpelling = true)]
        public static extern int RestoreProjectSettings([In][MarshalAs(UnmanagedType.LPStr)] string strName);

        /// <summary>
        /// TEVB_LogInfo and TEVB_LogError must exist under exactly these names in the library, because
        /// ExactSpelling turns off name-suffix probing.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogInfo", ExactSpelling = true)]
        public static extern int DoLogPortal([In][MarshalAs(UnmanagedType.LPStr)] string p8Text, [In][MarshalAs(UnmanagedType.LPStr)] string p8File, int nLine);

        /// <summary>
        /// Takes the same arguments as DoLogPortal, with the caller's file and member joined into
        /// p8File and the line number in nLine.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogError", ExactSpelling = true)]
        public static extern int DoLogCritical([In][MarshalAs(UnmanagedType.LPStr)] string p8Text, [In][MarshalAs(UnmanagedType.LPStr)] string p8File, int nLine);

        public static void LogPortal(string strText, [CallerMemberName] string strMemberName = "", [CallerFilePath] string strFileName = "", [CallerLineNumber] int nLineNumber = 0)
        {
            // File path and member name are joined into one string because the native entry point
            // takes a single location text plus a line number.
            DoLogPortal(strText, strFileName + " : " + strMemberName, nLineNumber);
        }

        /// <summary>
        /// Same as LogPortal but sends the text to the TEVB_LogError entry point.
        /// </summary>
        public static void LogCritical(string strText, [CallerMemberName] string strMemberName = "", [CallerFilePath] string strFileName = "", [CallerLineNumber] int nLineNumber = 0)
        {
            DoLogCritical(strText, strFileName + " : " + strMemberName, nLineNumber);
        }

        /// <summary>
        /// Reports three values through out parameters in one call. The second and third are named
        /// to match the TerminationState and HowTerminated constants.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCompletedAcqStatus")]
        public static extern int GetCompletedAcqStatus(out int nAcquiring, out int nTerminationState, out int nHowTerminated);

        /// <summary>
        /// nBufferSizeBytes should not exceed the StringBuilder's capacity, because the marshalled
        /// buffer is sized from that capacity.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNSSUserDataPath", ExactSpelling = true)]
        public static extern int GetNSSUserDataPath([In][Out][MarshalAs(UnmanagedType.LPStr)] StringBuilder lpszUserDataPath, int nBufferSizeBytes);

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_CheckLicenseKey")]
        public static extern int TEVB_CheckLicenseKey(int nLicenseKeyOption);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveMapFiles", ExactSpelling = true)]
        public static extern int SaveMapFiles([In][MarshalAs(UnmanagedType.LPStr)] string strDestinationFolderName);


        /// <summary>
        /// Returns true when the caller now holds a connection. Each true result must later be
        /// matched by one DisconnectFromPathfinder call. For example, two callers connecting take
        /// the count from 0 to 1, calling native Connect, and then from 1 to 2 with no native call.
        /// </summary>
        public static bool ConnectToPathfinder()
        {
            bool success = false;
            // Without the lock, two threads could both see a count of zero and each call the
            // native Connect.
            lock (objLock)
            {
                if (m_nNumConnections == 0)
                {
                    // TryConnect folds thrown exceptions into Error as well, so a missing library
                    // and a refused connection take the same path here.
                    if (TryConnect() == Error)
                    {
                        // On failure the count stays at zero, so the next ConnectToPathfinder call
                        // tries the native Connect again.
                        LoggingService.Log.Error("ConnectToPathfinder - Error connecting", null);
                    }
                    else
                    {
                        LoggingService.Log.Info("ConnectToPathfinder - Success connecting");
                        // The count rises only after a successful native Connect, so a failed
                        // attempt never leaves a phantom connection to undo.
                        ++m_nNumConnections;
                        success = true;
                    }
                }
                else
                {
                    // Later callers rely on the existing count and make no native call. The
                    // connection is shared, not opened again.
                    LoggingService.Log.Info("ConnectToPathfinder - already connected.");
                    ++m_nNumConnections;
                    success = true;
                }

                LoggingService.Log.Info("ConnectToPathfinder - num connections = " + m_nNumConnections);
            }

            return success;
        }

        /// <summary>
        /// Returns whatever Connect returns, or Error if the call throws. For example, a
        /// DllNotFoundException from a missing library at PORTAL_DLL_NAME is logged and becomes
        /// Error.
        /// </summary>
        private static int TryConnect()
        {
            try
            {
                return Connect();
            }
            catch (System.Exception ex)
            {
                LoggingService.Log.Error("Exception during pathfinder connection attempt", ex);
            }
            return Error;
        }

        /// <summary>
        /// Mirror of ConnectToPathfinder. For example, a count of 2 drops to 1 with no native call,
        /// and a count of 1 calls native Disconnect and drops to 0. It returns false only when
        /// there was nothing to release.
        /// </summary>
        public static bool DisconnectFromPathfinder()
        {
            bool success = false;
            lock (objLock)
            {
                // A disconnect with no matching connect is logged and leaves the count unchanged,
                // so the count never goes below zero through this method.
                if (m_nNumConnections <= 0)
                {
                    LoggingService.Log.Error("DisconnectFromPathfinder - Error - m_nNumConnections = " + m_nNumConnections, null);
                }
                else if (m_nNumConnections == 1)
                {
                    // Disconnect runs before the count is reset. If it throws, the exception
                    // leaves the method, the lock is released, and the count stays at 1.
                    Disconnect();
                    LoggingService.Log.Info("DisconnectFromPathfinder - Success disconnecting");
                    m_nNumConnections = 0;
                    success = true;
                }
                else if (m_nNumConnections > 1)
                {
                    // Other holders still rely on the native connection, so only the count is
                    // reduced here.
                    LoggingService.Log.Info("DisconnectFromPathfinder - decrementing number of connections, remaining connected.");
                    --m_nNumConnections;
                    success = true;
                }

                // Logged on every path, including the error branch, so the log always shows the
                // count after each disconnect attempt.
                LoggingService.Log.Info("DisconnectFromPathfinder - num connections = " + m_nNumConnections);
            }

            return success;
        }
    }
}
