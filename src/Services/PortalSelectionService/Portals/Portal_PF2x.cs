/*
 * Declares managed bindings to a native portal library loaded from a fixed install path, together
 * with the integer IDs and status values its functions take and return. Logging helpers forward
 * text to the library's own log along with the caller's file, member and line. All process-wide
 * state is a connection counter guarded by one lock: ConnectToPathfinder calls the native Connect
 * only when the counter is zero, and DisconnectFromPathfinder calls the native Disconnect only
 * when it falls from one to zero. Callers are expected to pair each successful connect with one
 * disconnect.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Fenvaza.Pathfinder.Services.LoggingService;


namespace Fenvaza.Pathfinder.Services.PortalSelectionService.Portals
{
   /// <summary>
   /// Every member is static, so the class acts as a single shared gateway; the only mutable state
   /// is the counter and lock in the connect region.
   /// </summary>
   public class Portal_PF2x
   {
        /// <summary>
        /// DllImport needs a compile-time constant, so the library can only be loaded from this
        /// absolute path; if the file is missing, the runtime throws a DllNotFoundException on the
        /// first call into it.
        /// </summary>
        public const string PORTAL_DLL_NAME = @"C:\Program Files\Thermo Scientific\Pathfinder\TE Portal\TEPortal.dll";

        #region DLL Functions - from PortalAPI.pas

        /// <summary>
        /// Only the value Error (-1) is treated as failure by ConnectToPathfinder; any other return
        /// counts as connected. Call it through ConnectToPathfinder so the shared counter stays in
        /// step with the native state.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Connect")]
        public static extern Int32 Connect();


        /// <summary>
        /// Has no return code, so success cannot be checked; DisconnectFromPathfinder calls it only
        /// when the counter is exactly one.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Disconnect")]
        public static extern void Disconnect();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetLastError")]
        public static extern Int32 GetLastError();


        /// <summary>
        /// The native side writes ANSI text into lpBuffer and is told nMaxSize as the limit, so the
        /// StringBuilder's capacity must be at least nMaxSize.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetErrorString", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 GetErrorString([In, Out, MarshalAs(UnmanagedType.LPStr)]StringBuilder lpBuffer, Int32 nMaxSize, Int32 nErrorCode);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSFrontEnd")]
        public static extern Int32 EDSFrontEnd(Int32 nFrontEnd);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ProjectExplorerDisplay")]
        public static extern Int32 DisplayProjectExplorer();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesDisplay")]
        public static extern Int32 DisplayAcquisitionProperties();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesValidate")]
        public static extern Int32 ValidateAcquisitionProperties();

        /* EDS Parameter IDs */
        public const Int32 EDSZeroCutoff = 1;
        /// <summary>
        /// These IDs are passed as iCode to GetEDSParameter and SetEDSParameter.
        /// </summary>
        public const Int32 EDSTimeLimit = 3;
        public const Int32 EDSVFSLimit = 4;
        public const Int32 EDSMinROI = 5;
        public const Int32 EDSMaxROI = 6;
        public const Int32 EDSROICounts = 7;
        public const Int32 EDSEnergyRange = 9;
        public const Int32 EDSTimeConstant = 11;



        /// <summary>
        /// The parameter value comes back through pvalue, while the return value is a status code,
        /// so both need checking before the value is used.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetEDSParameter")]
        public static extern Int32 GetEDSParameter(Int32 iCode, out Int32 pvalue);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetEDSParameter")]
        public static extern Int32 SetEDSParameter(Int32 iCode, Int32 iValue);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadEDSParameters")]
        public static extern Int32 LoadEDSParameters();


        /* Image Parameter IDs */
        public const Int32 ImageXRes = 100;
        /// <summary>
        /// The 100-range IDs belong with the image parameter functions below, not with the EDS or
        /// SI ones.
        /// </summary>
        public const Int32 ImageYRes = 101;
        public const Int32 ImageFrameTime = 102;
        public const Int32 ImageNumFrames = 103;




        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetImageParameter")]
        public static extern Int32 GetImageParameter(Int32 iCode, out Int32 pvalue);
        

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetImageParameter")]
        public static extern Int32 SetImageParameter(Int32 iCode, Int32 iValue);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadImageParameters")]
        public static extern Int32 LoadImageParameters();


        /* SI parameter IDs */
        public const Int32 SIXRes = 200;
        /// <summary>
        /// The 200-range IDs belong with GetSIParameter and SetSIParameter.
        /// </summary>
        public const Int32 SIYRes = 201;
        public const Int32 SIFrameTime = 202;
        public const Int32 SINumFrames = 203;
        public const Int32 SITermCountsPerPixel = 204;
        public const Int32 SITermMapVFS = 205;
        public const Int32 SITermMapElementNum = 206;
        public const Int32 SITermMapElementLine = 207;
        public const Int32 SIConcurrentVideo = 208;
        public const Int32 SIEnableDrift = 209;
        public const Int32 SIEnableExtSyncPulse = 210;
        public const Int32 SIExtSyncPulseTimeUS = 211;
        public const Int32 SIUseTemplate = 212;
        public const Int32 SIOverlayMapsOnGrey = 213;





        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSIParameter")]
        public static extern Int32 GetSIParameter(Int32 iCode, out Int32 pvalue);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetSIParameter")]
        public static extern Int32 SetSIParameter(Int32 iCode, Int32 iValue);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadSIParameters")]
        public static extern Int32 LoadSIParameters();


        /// <summary>
        /// Start, Stop, Pause, Cont and Abort come in matching EDS, SI and image variants; each
        /// returns a status code and takes no arguments.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartEDSAcq")]
        public static extern Int32 StartEDSAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartSIAcq")]
        public static extern Int32 StartSIAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartImageAcq")]
        public static extern Int32 StartImageAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopEDSAcq")]
        public static extern Int32 StopEDSAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopSIAcq")]
        public static extern Int32 StopSIAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopImageAcq")]
        public static extern Int32 StopImageAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseEDSAcq")]
        public static extern Int32 PauseEDSAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseSIAcq")]
        public static extern Int32 PauseSIAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseImageAcq")]
        public static extern Int32 PauseImageAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContEDSAcq")]
        public static extern Int32 ContEDSAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContSIAcq")]
        public static extern Int32 ContSIAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContImageAcq")]
        public static extern Int32 ContImageAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortEDSAcq")]
        public static extern Int32 AbortEDSAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortSIAcq")]
        public static extern Int32 AbortSIAcq();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortImageAcq")]
        public static extern Int32 AbortImageAcq();


        /// <summary>
        /// The running flag is written to status and is separate from the returned status code, so
        /// a failed call can leave status without a meaningful value.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSAcqRunning")]
        public static extern Int32 EDSAcqRunning(out Int32 status);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SIAcqRunning")]
        public static extern Int32 SIAcqRunning(out Int32 status);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ImageAcqRunning")]
        public static extern Int32 ImageAcqRunning(out Int32 status);


        /// <summary>
        /// File names are marshaled as ANSI LPStr, so characters outside the system ANSI code page
        /// will not reach the native side intact; the same holds for every string parameter here.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageTiff", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 RetrieveGreyImageTiff([In, MarshalAs(UnmanagedType.LPStr)] string strFileName);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveMapsImageTiff", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 RetrieveMapsImageTiff([In, MarshalAs(UnmanagedType.LPStr)] string strFileName);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageCSV", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 RetrieveGreyImageCSV([In, MarshalAs(UnmanagedType.LPStr)] string strFileName);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetBaseName", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 SetBaseName([In, MarshalAs(UnmanagedType.LPStr)] string strName);


        /// <summary>
        /// The button the user picked is returned through pnMessageBoxReturnValue, apart from the
        /// call's status code.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_DisplayMessageBox", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 DisplayMessageBox([MarshalAs(UnmanagedType.LPStr)] string strMessage, Int32 nType, out Int32 pnMessageBoxReturnValue);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PutSpectrum")]
        public static extern Int32 PutSpectrum();

        
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSpectrum")]
        public static extern Int32 GetSpectrum();
        

        /// <summary>
        /// The spectrum getters return their values directly and give no status code, so a failure
        /// cannot be told apart from a real value.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetAccVoltage")]
        public static extern double SpectrumGetAccVoltage();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetTakeOff")]
        public static extern double SpectrumGetTakeOff();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetNumberChannels")]
        public static extern Int32 SpectrumGetNumberChannels();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetChannelResolution")]
        public static extern Int32 SpectrumGetChannelResolution();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetStartChannel")]
        public static extern Int32 SpectrumGetStartChannel();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetLiveTime_ms")]
        public static extern Int32 SpectrumGetLiveTime_ms();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetDeadTime_ms")]
        public static extern Int32 SpectrumGetDeadTime_ms();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetCountRate")]
        public static extern Int32 SpectrumGetCountRate();


        /// <summary>
        /// The native side is given nMaxSize as the limit for filling pData, so the managed array
        /// must hold at least nMaxSize elements; the returned Int32 is a status.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetSpecData")]
        public static extern Int32 SpectrumGetData([In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Int32[] pData, Int32 nMaxSize);


        /// <summary>
        /// The spectrum setters return void, so there is no way to confirm here that a value was
        /// accepted.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetAccVoltage")]
        public static extern void SpectrumSetAccVoltage(double dAccVoltage);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetTakeOff")]
        public static extern void SpectrumSetTakeOff(double dTakeOffAngle);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetNumberChannels")]
        public static extern void SpectrumSetNumberChannels(Int32 lNumChannels);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetChannelResolution")]
        public static extern void SpectrumSetChannelResolution(Int32 nEVPerChan);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetStartChannel")]
        public static extern void SpectrumSetStartChannel(Int32 lStartChannel);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetLiveTime_ms")]
        public static extern void SpectrumSetLiveTime_ms(Int32 lLiveTime);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetDeadTime_ms")]
        public static extern void SpectrumSetDeadTime_ms(Int32 lDeadTime);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetCountRate")]
        public static extern void SpectrumSetCountRate(Int32 lCountRate);


        /// <summary>
        /// pData is input only; nMaxSize tells the native side how many elements to read, so it
        /// must not exceed the array's length.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetSpecData")]
        public static extern Int32 SpectrumSetData([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Int32[] pData, Int32 nMaxSize);


        /// <summary>
        /// All four arrays are sized by lNumElements and correspond by index: atomic numbers and
        /// X-ray lines go in, and intensities and uncertainties are written back at the same
        /// positions. Each array therefore needs at least lNumElements entries.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNetIntensities")]
        public static extern Int32 GetNetIntensities(Int32 lNumElements, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpAtomicNumbers, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpXrayLines, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpIntensities, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpUncertainties);
        

        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveEDSParameters")]
        public static extern Int32 RetrieveEDSParameters();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveImageParameters")]
        public static extern Int32 RetrieveImageParameters();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveSIParameters")]
        public static extern Int32 RetrieveSIParameters();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetActiveEDSFrontEnd")]
        public static extern Int32 GetActiveEDSFrontEnd();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumFrontEnds")]
        public static extern Int32 GetNumFrontEnds();


        /// <summary>
        /// The input count arrives through pnNumInputs; a valid nInputNum for SetupMCSInput
        /// presumably lies within that count, and fAcquire takes an integer flag such as the True
        /// or False constants.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumMCSInputs")]
        public static extern Int32 GetNumMCSInputs(out Int32 pnNumInputs);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetupMCSInput", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 SetupMCSInput(Int32 nInputNum, Int32 fAcquire, [In, MarshalAs(UnmanagedType.LPStr)] string lpszName);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCurrentDeadTime")]
        public static extern Int32 GetCurrentDeadTime(out Int32 pnCurrentDeadTime);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_IsDetectorReady")]
        public static extern Int32 IsDetectorReady();


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageTIFF", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 RetrieveOverlayGreyImageTiff([In, MarshalAs(UnmanagedType.LPStr)] string strFileName);


        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageLegendCSV", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 RetrieveOverlayGreyImageLegendCSV([In, MarshalAs(UnmanagedType.LPStr)] string strFileName);


  		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveSpectrum", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 SaveSpectrum([In, MarshalAs(UnmanagedType.LPStr)] string strFileName);


		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettings", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 SaveProjectSettings([In, MarshalAs(UnmanagedType.LPStr)] string strName);


		/// <summary>
		/// pnStatus is compared with the SaveProjectSettings constants below; the returned value is
		/// the call's own status code.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSaveProjectSettingsStatus", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 GetSaveProjectSettingsStatus(out Int32 pnStatus);


		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettingsKill", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 SaveProjectSettingsKill();


		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RestoreProjectSettings", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 RestoreProjectSettings([In, MarshalAs(UnmanagedType.LPStr)] string strName);


        /// <summary>
        /// Possible pnStatus values from GetSaveProjectSettingsStatus.
        /// </summary>
        public const Int32 SaveProjectSettingsNotDone = 0;
        public const Int32 SaveProjectSettingsDoneOK = 1;
        public const Int32 SaveProjectSettingsDoneCancel = 2;


		/// <summary>
		/// The entry point name must match the export name exactly;
		/// ExactSpelling stops the runtime from trying an A-suffixed variant.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogInfo", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 DoLogPortal([In, MarshalAs(UnmanagedType.LPStr)] string p8Text, [In, MarshalAs(UnmanagedType.LPStr)] string p8File, Int32 nLine);


		/// <summary>
		/// Called through LogCritical, which fills in the file, member and line automatically.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogError", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 DoLogCritical([In, MarshalAs(UnmanagedType.LPStr)] string p8Text, [In, MarshalAs(UnmanagedType.LPStr)] string p8File, Int32 nLine);


        /// <summary>
        /// All three results come back through out parameters; nTerminationState and nHowTerminated
        /// map to the two constant groups below.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCompletedAcqStatus")]
        public static extern Int32 GetCompletedAcqStatus(out Int32 nAcquiring, out Int32 nTerminationState, out Int32 nHowTerminated);


        /// <summary>
        /// Both groups use -1 for undefined, which differs from the 0-based defined states.
        /// </summary>
        public const Int32 TerminationStateUndefined = -1;
        public const Int32 TerminationStateSuccessful = 0;
        public const Int32 TerminationStateUnsuccessful = 1;
        public const Int32 TerminationStateSIFull = 2;

        public const Int32 HowTerminatedUndefined = -1;
        public const Int32 HowTerminatedStopped = 0;
        public const Int32 HowTerminatedAborted = 1;
        public const Int32 HowTerminatedNormally = 2;


        /// <summary>
        /// The native side writes up to nBufferSizeBytes of ANSI text, so the StringBuilder's
        /// capacity must cover that size.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNSSUserDataPath", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern Int32 GetNSSUserDataPath([In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder lpszUserDataPath, Int32 nBufferSizeBytes);


        /// <summary>
        /// Unlike the other bindings, the managed name keeps the exported prefix.
        /// </summary>
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_CheckLicenseKey")]
        public static extern Int32 TEVB_CheckLicenseKey(Int32 nLicenseKeyOption);


		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveMapFiles", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern Int32 SaveMapFiles([In, MarshalAs(UnmanagedType.LPStr)] string strDestinationFolderName);

        #endregion 


        /// <summary>
        /// Shared status values; ConnectToPathfinder tests a connect result only against Error.
        /// </summary>
        public const Int32 NoError = 0;
        public const Int32 Error = -1;
        public const Int32 True = 1;
        public const Int32 False = 0;


        #region DLL Logging Functions

        /// <summary>
        /// The compiler fills strMemberName, strFileName and nLineNumber at each call site, so
        /// callers pass only text. The native log receives the file and member joined as "path :
        /// member", for example "C:\src\Scan.cs : Run", with the line number passed separately. The
        /// native return value is discarded.
        /// </summary>
        public static void LogPortal(string strText,
                             [CallerMemberName] string strMemberName = "",
                             [CallerFilePath] string strFileName = "",
                             [CallerLineNumber] Int32 nLineNumber = 0)
        {
            DoLogPortal(strText, strFileName + " : " + strMemberName , nLineNumber);
        }


        /// <summary>
        /// Same caller-info handling as LogPortal, but routed to the native error log.
        /// </summary>
        public static void LogCritical(string strText,
                               [CallerMemberName] string strMemberName = "",
                               [CallerFilePath] string strFileName = "",
                               [CallerLineNumber] Int32 nLineNumber = 0)
        {
            DoLogCritical(strText, strFileName + " : " + strMemberName, nLineNumber);
        }

        #endregion


        #region Connect Functions

        /// <summary>
        /// Number of outstanding successful ConnectToPathfinder calls; it starts at zero and is
        /// only read or changed while objLock is held.
        /// </summary>
        private static Int32 m_nNumConnections;
        private static readonly object objLock = new object(); // For thread safety

        /// <summary>
        /// Reference-counted connect. For example, three successful calls produce one native
        /// Connect and leave the count at 3. A failed first attempt leaves the count at 0 and
        /// returns false, so the next call tries the native connect again. The lock is held during
        /// the native call, so concurrent callers wait rather than connecting twice.
        /// </summary>
        public static bool ConnectToPathfinder()
        {
            bool bSuccess = false;

            lock (objLock){
                if (m_nNumConnections == 0)
                {                
                    // TryConnect turns a load failure into Error as well, so a missing library
                    // takes this branch instead of throwing out of the lock.
                    if (TryConnect() == Portal_PF2x.Error)
                    {                        
                        Log.Error("ConnectToPathfinder - Error connecting", null);
                    }
                    else
                    {
                        Log.Info("ConnectToPathfinder - Success connecting");

                        // The count is raised only after a successful native connect, which keeps
                        // zero meaning that no native connection is open.
                        m_nNumConnections++;
                        bSuccess = true;
                    }
                }
                else
                {
                    Log.Info("ConnectToPathfinder - already connected.");
                    // Later callers share the existing native connection and only add to the
                    // count.
                    m_nNumConnections++;
                    bSuccess = true;
                }
                Log.Info("ConnectToPathfinder - num connections = " + m_nNumConnections);
            }

            return bSuccess;
        }

        /// <summary>
        /// Wraps Connect so a load or entry-point failure of the native library, which surfaces as
        /// an exception on the first call, is logged and turned into the same Error result as a
        /// refused connection.
        /// </summary>
        private static int TryConnect()
        {
            try
            {
                // The first call into the library is where load and entry-point failures surface
                // as exceptions.
                return Connect();
            }
            catch (Exception e)
            {
                Log.Error("Exception during pathfinder connection attempt", e);
                // The caller's comparison treats an exception exactly like an error code from the
                // library.
                return Error;
            }

        }

        /// <summary>
        /// Mirrors ConnectToPathfinder. For example, from a count of 3, two calls lower it to 2 and
        /// then 1, and the third calls the native Disconnect and sets it to 0. A call made at 0
        /// logs an error, returns false and leaves the count unchanged.
        /// </summary>
        public static bool DisconnectFromPathfinder()
        {
            bool bSuccess = false;
            lock (objLock){
                // Catches unbalanced disconnects; the count is never driven below zero.
                if (m_nNumConnections <= 0)
                {
                    Log.Error("DisconnectFromPathfinder - Error - m_nNumConnections = " + m_nNumConnections, null);
                }
                else if (m_nNumConnections == 1)
                {
                    // Disconnect runs before the count is reset, so if it throws, the count stays
                    // at 1 and the lock statement still releases objLock.
                    Disconnect();
                    Log.Info("DisconnectFromPathfinder - Success disconnecting");
                    m_nNumConnections = 0;
                    bSuccess = true;
                }
                else if (m_nNumConnections > 1)
                {
                    Log.Info("DisconnectFromPathfinder - decrementing number of connections, remaining connected.");
                    m_nNumConnections--;
                    bSuccess = true;
                }
                // Logged on every path, including the error path, so the log shows the count after
                // each call.
                Log.Info("DisconnectFromPathfinder - num connections = " + m_nNumConnections);
            }
            return bSuccess;
        }

        #endregion
   }
}
