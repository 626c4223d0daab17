using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Fenvaza.Pathfinder.Services.PortalSelectionService.Portals
{
	/// <summary>
	/// Class to define a number of constants (public const) and methods (public static extern) to control
	/// the acquisition hardware connected to the NORAN System Seven PC.
	/// </summary>
	public class Portal_GDI2x
    {
        /// <summary>
        /// Guards m_nNumConnections; the count is read and written only while this lock is held.
        /// </summary>
        private static readonly object objLock = new object();

		/// <summary>
		/// The absolute path is resolved when the first native method is called, so the library
		/// must be installed at exactly this location or every call fails with a load exception.
		/// </summary>
		public const string PORTAL_DLL_NAME = @"C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal.dll";

        /// <summary>
        /// Number of callers currently sharing the single native connection; zero means
        /// TEVB_Connect has not succeeded or the last holder has disconnected.
        /// </summary>
        private static int m_nNumConnections = 0;
		///=================
		/// EDS Parameters
		///=================
		///
		/// Flag determining if spectra with zero counts are
		/// cutoff (1) or will be retained (0).

		public const int EDSZeroCutoff = 1;

		/// Integer value; the maximum limit on the acquisition
		/// time, in seconds.

		public const int EDSTimeLimit = 3;

		/// Integer value; the maximum limit on the number of
		/// valid frames, in seconds.

		public const int EDSVFSLimit = 4;

		/// Integer value; lower ROI boundary; value is inclusive.

		public const int EDSMinROI = 5;

		/// Integer value; upper ROI boundary; value is inclusive.

		public const int EDSMaxROI = 6;

		/// Integer value; the total counts within the ROI.

		public const int EDSROICounts = 7;

		/// Integer value; the upper energy display limit for
		/// spectrum and image display, in eV.
		/// This parameter has no effect on the number of channels
		/// displayed in any spectrum overlay windows, which are
		/// always displayed over the full energy range.

		public const int EDSEnergyRange = 9;

		/// Integer value; the input time constant of the pulse
		/// processor, in units of 100 nS.

		public const int EDSTimeConstant = 11;



		///=================
		/// Image Parameters
		///=================

		/// Image X Resolution; valid values: 64, 128, 256, 512, 1024, 2048.

		public const int ImageXRes = 100;
		
		/// Image Y Resolution; valid values: 64, 128, 256, 512, 1024, 2048.

		public const int ImageYRes = 101;
		
		/// Image dwell time, in ms; valid in range of [1,99] ms.

		public const int ImageFrameTime = 102;

		/// Integer value; the total number of frames collected
		/// during image acquisition.

		public const int ImageNumFrames = 103;

		///=================
		/// Spot Analysis Parameters
		///=================
		///
		/// Integer value; the X resolution of the spectral image.

		public const int SIXRes = 200;

		/// Integer value; the Y resolution of the spectral image.

		public const int SIYRes = 201;

		/// Integer value; the time the electron beam spends
		/// dwelled on the analysis spot, in ms, per frame.

		public const int SIFrameTime = 202;

		/// A value 1 specifies infinite time on spot; a value 2
		/// specifies finite time on spot; a greater value specifies
		/// the number of times that the spot measurement will
		/// be repeated in sequence.
		/// The value should be * 2 * when Concurrent Video is 
		/// enabled, because in that case frames are alternately 
		/// collected in spectrum and image exposure modes.

		public const int SINumFrames = 203;

		/// <summary>
		/// The SI parameter codes from here through 213 are consecutive identifiers for
		/// GetSIParameter and SetSIParameter; the numbers are fixed by the native library and must
		/// not be renumbered.
		/// </summary>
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

		///==============
		/// No error code

		public const int NoError = 0;

		///===========
		/// Error code

		public const int Error = -1;

		/// <summary>
		/// Integer boolean values used by the native calls, for example in the running queries and
		/// IsDetectorReady.
		/// </summary>
		public const int True = 1;

		public const int False = 0;

		///===================================
		/// Result of TEVB_SaveProjectSettings

		public const int SaveProjectSettingsNotDone = 0;

		/// <summary>
		/// SaveProjectSettingsDoneOK and SaveProjectSettingsDoneCancel are the values
		/// GetSaveProjectSettingsStatus reports once a save has finished.
		/// </summary>
		public const int SaveProjectSettingsDoneOK = 1;

		public const int SaveProjectSettingsDoneCancel = 2;

		///==================================
		/// Result of Acquisition State Query
		/// TEVB_GetCompletedAcqStatus

		public const int TerminationStateUndefined = -1;

		/// <summary>
		/// TerminationState values are reported through the nTerminationState output of
		/// GetCompletedAcqStatus.
		/// </summary>
		public const int TerminationStateSuccessful = 0;

		public const int TerminationStateUnsuccessful = 1;

		public const int TerminationStateSIFull = 2;

		/// Result of Acquisition State Query
		/// TEVB_GetCompletedAcqStatus

		public const int HowTerminatedUndefined = -1;

		/// <summary>
		/// HowTerminated values are reported through the nHowTerminated output of
		/// GetCompletedAcqStatus.
		/// </summary>
		public const int HowTerminatedStopped = 0;

		public const int HowTerminatedAborted = 1;

		public const int HowTerminatedNormally = 2;

		/// Connect to Spirit.
        [DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Connect")]
		public static extern int Connect();
		
		/// Disconnect from Spirit.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_Disconnect")]
		public static extern void Disconnect();

		/// Retrieve last error code as int.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetLastError")]
		public static extern int GetLastError();


		///==========================================================
		/// Retrieve string for the current error code defined above.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetErrorString", ExactSpelling = true)]
		public static extern int GetErrorString([In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder lpBuffer, int nMaxSize, int nErrorCode);

		///=============================================
		/// Set the EDS front end to be active; valid
		/// values are 0-3.
		
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSFrontEnd")]
		public static extern int EDSFrontEnd(int nFrontEnd);

		/// Display the Project Explorer window.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ProjectExplorerDisplay")]
		public static extern int DisplayProjectExplorer();

		/// Display the Acquisition Properties dialog.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesDisplay")]
		public static extern int DisplayAcquisitionProperties();

		/// Attempt to validate the Acquisition Properties parameters.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AcquisitionPropertiesValidate")]
		public static extern int ValidateAcquisitionProperties();
		
		///=============================================
		/// 
		/// Set or read the value of an EDS Parameter.
		/// Values can only be read or set if no acquisition
		/// is currently running.
		
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetEDSParameter")]
		public static extern int GetEDSParameter(int iCode, out int pvalue);
		
		/// <summary>
		/// As with the getter, the value can only be set when no acquisition is running; the int
		/// result is the status code.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetEDSParameter")]
		public static extern int SetEDSParameter(int iCode, int iValue);

		///=================================
		/// Load all EDS parameters into 
		/// Project Explorer/Acquisition
		/// Properties

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadEDSParameters")]
		public static extern int LoadEDSParameters();

		///=============================================
		/// 
		/// Set or read the value of an Image Parameter.
		/// Values can only be read or set if no acquisition
		/// is currently running.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetImageParameter")]
		public static extern int GetImageParameter(int iCode, out int pvalue);
		
		/// <summary>
		/// Subject to the same rule of no running acquisition; the meaning of iValue depends on
		/// which Image code is passed.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetImageParameter")]
		public static extern int SetImageParameter(int iCode, int iValue);

		///=================================
		/// Load all Image parameters into 
		/// Project Explorer/Acquisition
		/// Properties

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadImageParameters")]
		public static extern int LoadImageParameters();
		
		///=============================================
		/// 
		/// Set or read the value of a Spot Analysis (Spatial Information)
		/// parameter. Values can only be read or set if no acquisition
		/// is currently running.
		
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSIParameter")]
		public static extern int GetSIParameter(int iCode, out int pvalue);
		
		/// <summary>
		/// Subject to the same rule of no running acquisition; use the SI codes defined above for
		/// iCode.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetSIParameter")]
		public static extern int SetSIParameter(int iCode, int iValue);

		///=================================
		/// Load all Spot Analysis (Spacial 
		/// Information) parameters into 
		/// Project Explorer/Acquisition
		/// Properties

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LoadSIParameters")]
		public static extern int LoadSIParameters();
		
		/// Start an EDS acquisition.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartEDSAcq")]
		public static extern int StartEDSAcq();

		/// Start a SI acquisition.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartSIAcq")]
		public static extern int StartSIAcq();

		/// Start a Image acquisition (blocks while acquiring).
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StartImageAcq")]
		public static extern int StartImageAcq();

		/// Pause a current EDS acquisition.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopEDSAcq")]
		public static extern int StopEDSAcq();

		/// Pause a current SI acquisition (completes current SI measurement before pausing).
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopSIAcq")]
		public static extern int StopSIAcq();

		/// Pause a current Image acquisition.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_StopImageAcq")]
		public static extern int StopImageAcq();

		/// Pause a current EDS acquisition; Acquisition may be resumed with ContEDSAcq.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseEDSAcq")]
		public static extern int PauseEDSAcq();

		/// Pause a current SI acquisition (immediately); acqusition may be resumed with ContSIAcq.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseSIAcq")]
		public static extern int PauseSIAcq();

		/// Pause a current Image acquisition; Acquisition may be resumed with ContImageAcq.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PauseImageAcq")]
		public static extern int PauseImageAcq();

		/// Continue (resume) a paused EDS acquisition.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContEDSAcq")]
		public static extern int ContEDSAcq();

		/// Continue (resume) a paused SI acquisition.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContSIAcq")]
		public static extern int ContSIAcq();

		/// Continue (resume) a paused Image acquisition.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ContImageAcq")]
		public static extern int ContImageAcq();

		/// Abort an EDS acquisition (immdediately).
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortEDSAcq")]
		public static extern int AbortEDSAcq();

		/// Abort a SI acquisition (immediately).
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortSIAcq")]
		public static extern int AbortSIAcq();

		/// Abort an Image acquisition (immediately).
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_AbortImageAcq")]
		public static extern int AbortImageAcq();

		///==========================================
		/// Query whether an EDS Acquisition is active

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_EDSAcqRunning")]
		public static extern int EDSAcqRunning(out int status);

		///==========================================
		/// Query whether a SI Acquisition is active

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SIAcqRunning")]
		public static extern int SIAcqRunning(out int status);

		///==============================================
		/// Query whether an Image Acquisition is active

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_ImageAcqRunning")]
		public static extern int ImageAcqRunning(out int status);

		///======================================
		/// Save current grayscale image to a .tif
		/// file, where the name of the file is 
		/// passed as a function argument.
		/// Return code non-zero indicates that an image is not active
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageTiff", ExactSpelling = true)]
		public static extern int RetrieveGreyImageTiff([MarshalAs(UnmanagedType.LPStr),In] string strFileName);
		
		///======================================
		/// Save current elemental maps image to a .tif
		/// file, where the name of the file is 
		/// passed as a function argument.
		/// Return code non-zero indicates that an image is not active

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveMapsImageTiff", ExactSpelling = true)]
		public static extern int RetrieveMapsImageTiff([MarshalAs(UnmanagedType.LPStr),In] string strFileName);
		
		///===================================
		/// Save current grayscale image data
		/// to a .csv file, where the name of
		/// the file is passed as a function 
		/// argument.
		/// Return code non-zero indicates that an image is not active
		
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveGreyImageCSV", ExactSpelling = true)]
		public static extern int RetrieveGreyImageCSV([MarshalAs(UnmanagedType.LPStr),In] string strFileName);

		///===========================================
		/// Set the base name for the next spectrum
		/// or image file to be saved in the Data
		/// directory; filename with two-digit suffix
		/// starting with .00

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetBaseName", ExactSpelling = true)]
		public static extern int SetBaseName([MarshalAs(UnmanagedType.LPStr),In] string strName);

		///===========================
		/// Display a message box with
		/// the specified text and the
		/// specified button combination.
		///
		/// Valid combinations, as defined
		/// in winuser.h, are:
		///  MB_HELP           0x00004000L
		///  MB_ICONASTERISK   0x00000040L
		///  MB_ICONEXCLAMATION 0x00000030L
		///  MB_ICONHAND       0x00000010L
		///  MB_ICONINFORMATION MB_ICONASTERISK
		///  MB_ICONQUESTION   0x00000020L
		///  MB_ICONSTOP       0x00000010L
		///  MB_ICONWARNING    0x00000030L
		///  MB_OK             0x00000000L
		///  MB_OKCANCEL       0x00000001L
		///  MB_RETRYCANCEL    0x00000005L
		///  MB_YESNO          0x00000004L
		///  MB_YESNOCANCEL    0x00000003L
		///
		/// The return value, placed into the 
		/// nReturnValue output field,
		/// will be one of the following values, 
		/// as defined in winuser.h:
		///   IDCANCEL 2
		///   IDNO     7
		///   IDOK     1
		///   IDRETRY  4
		///   IDYES    6
		///////////////////////////////////////////
		
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_DisplayMessageBox", ExactSpelling = true)]
		public static extern int DisplayMessageBox([MarshalAs(UnmanagedType.LPStr)] string strMessage,int nType,out int pnMessageBoxReturnValue);
	
		//=============
		// Spectrum API

		/// Save the current spectrum to file after
		/// setting its parameters.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_PutSpectrum")]
		public static extern int PutSpectrum();

		/// Retrieve the current spectrum from file into memory
		/// along with its parameters.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSpectrum")]
		public static extern int GetSpectrum();
		
		/// Set/get the accelerating voltage field of 
		/// the current spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetAccVoltage")]
		public static extern double SpectrumGetAccVoltage();
	
		/// Set/get the Take Off field of the current 
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetTakeOff")]
		public static extern double SpectrumGetTakeOff();

		/// Set/get the Number of Channels field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetNumberChannels")]
		public static extern int SpectrumGetNumberChannels();

		/// Set/get the Channel resolution field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetChannelResolution")]
		public static extern int SpectrumGetChannelResolution();

		/// Set/get the Start Channel field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetStartChannel")]
		public static extern int SpectrumGetStartChannel();

		/// Set/get the Live Time field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetLiveTime_ms")]
		public static extern int SpectrumGetLiveTime_ms();

		/// Set/get the Dead Time field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetDeadTime_ms")]
		public static extern int SpectrumGetDeadTime_ms();

		/// Set/get the Count Rate field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetCountRate")]
		public static extern int SpectrumGetCountRate();
 
		/// Copy spectrum data from the 
		/// in memory spectrum to the 
		/// caller supplied buffer.
		/// An array of at leat 4095 Int32
		/// should be supplied.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumGetSpecData")]
		public static extern int SpectrumGetData([In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Int32[] pData, int nMaxSize);

		/// Set/get the accelerating voltage field of 
		/// the current spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetAccVoltage")]
		public static extern void SpectrumSetAccVoltage(double dAccVoltage);
		
		/// Set/get the Take Off field of the current 
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetTakeOff")]
		public static extern void SpectrumSetTakeOff(double dTakeOffAngle);

		/// Set/get the Number of Channels field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetNumberChannels")]
		public static extern void SpectrumSetNumberChannels(int lNumChannels);

		/// Set/get the Channel resolution field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetChannelResolution")]
		public static extern void SpectrumSetChannelResolution(int nEVPerChan);

		/// Set/get the Start Channel field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetStartChannel")]
		public static extern void SpectrumSetStartChannel(int lStartChannel);

		/// Set/get the Live Time field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetLiveTime_ms")]
		public static extern void SpectrumSetLiveTime_ms(int lLiveTime);

		/// Set/get the Dead Time field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetDeadTime_ms")]
		public static extern void SpectrumSetDeadTime_ms(int lDeadTime);

		/// Set/get the Count Rate field of the current
		/// spectrum in memory.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetCountRate")]
		public static extern void SpectrumSetCountRate(int lCountRate);

		/// Copy spectrum data from the 
		/// caller supplied buffer into the 
		/// in memory spectrum

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SpectrumSetSpecData")]
		public static extern int SpectrumSetData([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Int32[] pData, int nMaxSize);

		/// Get net intensities from the current spectrum
		/// for the element/line pairs specified

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNetIntensities")]
		public static extern int GetNetIntensities(int lNumElements,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpAtomicNumbers, 
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpXrayLines, 
			[In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpIntensities, 
			[In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Int32[] lpUncertainties);
		
		/// Save the current system parameters in 
		/// memory (as labeled by energe, count-rage,
		/// and take-off) to a file (.ini), which will
		/// be located in Users/Shared/Thermo Scientific/
		/// Pathfinder/NSSFactoryCFG/Configurations/<energy>
		/// <countratetype>_<countratevalue>_<takeoff>.ini
		/// where 
		///   <energy> has a format similar to 300kV
		///   <countratetype> has a format similar to NCR or ICR
		///   <countratevalue> has a format similar to 45kcps
		///   <takeoff> has a format similar to 22deg

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveEDSParameters")]
		public static extern int RetrieveEDSParameters();

		/// Save the current Image mode parameters in 
		/// memory (as labeled by energe, count-rage,
		/// and take-off) to a file (.ini), which will
		/// be located in Users/Shared/Thermo Scientific/
		/// Pathfinder/NSSFactoryCFG/Configurations/<energy>
		/// <countratetype>_<countratevalue>_<takeoff>.ini
		/// where 
		///   <energy> has a format similar to 300kV
		///   <countratetype> has a format similar to NCR or ICR
		///   <countratevalue> has a format similar to 45kcps
		///   <takeoff> has a format similar to 22deg

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveImageParameters")]
		public static extern int RetrieveImageParameters();

		/// Save the current SI mode parameters in 
		/// memory (as labeled by energe, count-rage,
		/// and take-off) to a file (.ini), which will
		/// be located in Users/Shared/Thermo Scientific/
		/// Pathfinder/NSSFactoryCFG/Configurations/<energy>
		/// <countratetype>_<countratevalue>_<takeoff>.ini
		/// where 
		///   <energy> has a format similar to 300kV
		///   <countratetype> has a format similar to NCR or ICR
		///   <countratevalue> has a format similar to 45kcps
		///   <takeoff> has a format similar to 22deg

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveSIParameters")]
		public static extern int RetrieveSIParameters();

		/// Retrieve the current front_end
		/// index.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetActiveEDSFrontEnd")]
		public static extern int GetActiveEDSFrontEnd();

		/// Retrieve the number of installed
		/// EDS front_ends.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumFrontEnds")]
		public static extern int GetNumFrontEnds();

		/// Retrieve the number of inputs installed
		/// on the multi_channel_scaler

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNumMCSInputs")]
		public static extern int GetNumMCSInputs(out int pnNumInputs);

		/// Setup the specified MCS input to 
		/// accumulate (or not depending on fAcquire)
		/// counts for the detector specified by the 
		/// supplied name

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SetupMCSInput", ExactSpelling = true)]
		public static extern int SetupMCSInput(int nInputNum, int fAcquire, [In,MarshalAs(UnmanagedType.LPStr)] string lpszName);
        
		/// Retrieve the current dead_time
		/// value from the spectrum.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCurrentDeadTime")]
		public static extern int GetCurrentDeadTime(out int pnCurrentDeadTime);

		/// Return unemediately if the detector was ready the last time
		/// that an interaction was made with the detector; otherwise
		/// if the detector was not found ready the last time that the
		/// detector was contacted it waits up to 5 seconds to contact
		/// the detector again. Returns true if detector is found ready
		/// on second interaction; false if not.

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_IsDetectorReady")]
		public static extern int IsDetectorReady();

		/// Save current grayscale image along with overlay to a .tif
		/// file, where the name of the file is 
		/// passed as a function argument.
		/// Return code non-zero indicates that an image is not active
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageTIFF", ExactSpelling = true)]
		public static extern int RetrieveOverlayGreyImageTiff([MarshalAs(UnmanagedType.LPStr),In] string strFileName);

		/// Save grayscale palette legend of current grayscale image along with overlay to a .csv
		/// file, where the name of the file is 
		/// passed as a function argument.
		/// Return code non-zero indicates that an image is not active
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RetrieveOverlayGreyImageLegendCSV", ExactSpelling = true)]
		public static extern int RetrieveOverlayGreyImageLegendCSV([MarshalAs(UnmanagedType.LPStr),In] string strFileName);

		/// Save current spectrum to .msa file, first three lines containing useful information
		/// Return code non-zero indicates that at least one spectrum is not active
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveSpectrum", ExactSpelling = true)]
		public static extern int SaveSpectrum([MarshalAs(UnmanagedType.LPStr),In] string strFileName);

		/// Save current project settings with given file name
		/// when the save is already complete the return code is non-zero.
		/// The return code does not indicate that the file exists.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettings", ExactSpelling = true)]
		public static extern int SaveProjectSettings([MarshalAs(UnmanagedType.LPStr),In] string strName);

		/// Retrieve the status of the SaveProjectSettings.
		/// 0 - not done, 1 - Done, 2 - cancel
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetSaveProjectSettingsStatus", ExactSpelling = true)]
		public static extern int GetSaveProjectSettingsStatus(out int pnStatus);

		/// Kill the Save window after the save project settings.
		/// Only used for GUI regression cases.
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveProjectSettingsKill", ExactSpelling = true)]
		public static extern int SaveProjectSettingsKill();

		/// Restore previously save project settings from a given file name
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_RestoreProjectSettings", ExactSpelling = true)]
		public static extern int RestoreProjectSettings([MarshalAs(UnmanagedType.LPStr), In] string strName);


		///======================
		/// Log a message in the system log. Message is preceeded by the
		/// passed not-null terminated strings formated as follows:
		///   portal.(p8File):p8Text
		/// where the only argument with 8-bit strings.
		
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogInfo", ExactSpelling = true)]
		public static extern int DoLogPortal([MarshalAs(UnmanagedType.LPStr),In] string p8Text,
			[MarshalAs(UnmanagedType.LPStr), In] string p8File, int nLine);

		/// <summary>
		/// Writes to the same system log as DoLogPortal with the same argument layout, but through
		/// the error entry point.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_LogError", ExactSpelling = true)]
		public static extern int DoLogCritical([MarshalAs(UnmanagedType.LPStr), In] string p8Text,
			[MarshalAs(UnmanagedType.LPStr), In] string p8File, int nLine);

		/// Retrieve status of completed acquistion

		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetCompletedAcqStatus")]
		public static extern int GetCompletedAcqStatus(out int nAcquiring, out int nTerminationState, out int nHowTerminated);
		
		/// <summary>
		/// The caller sizes the StringBuilder and passes its capacity in bytes, and the native side
		/// writes the path into it as an 8-bit string.
		/// </summary>
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_GetNSSUserDataPath", ExactSpelling = true)]
		public static extern int GetNSSUserDataPath([MarshalAs(UnmanagedType.LPStr),In,Out] StringBuilder lpszUserDataPath, int nBufferSizeBytes);

		/// Check for Features Keys passed
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_CheckLicenseKey")]
		public static extern int TEVB_CheckLicenseKey(int nLicenseKeyOption);

		/// Save map files to specified directory name from display map file
		/// currently associated with current front end
		[DllImport(PORTAL_DLL_NAME, EntryPoint = "TEVB_SaveMapFiles", ExactSpelling = true)]
		public static extern int SaveMapFiles([MarshalAs(UnmanagedType.LPStr), In] string strDestinationFolderName);

        /// <summary>
        /// Sends an informational line to the native system log, tagged with the calling file and
        /// member. The compiler fills the Caller attributes, so callers pass only the text.
        /// </summary>
        public static void LogPortal(string strText,
                                       [CallerMemberName] string strMemberName = "",
                                       [CallerFilePath] string strFileName = "",
                                       [CallerLineNumber] int nLineNumber = 0)
        {
            // The file path and member name are joined into one p8File string, for example
            // "C:\src\Foo.cs : Start", and the line number goes separately.
            DoLogPortal(strText, strFileName + " : " + strMemberName, nLineNumber);
        }

        /// <summary>
        /// Same as LogPortal but routed to the native error entry point.
        /// </summary>
        public static void LogCritical(string strText,
                                       [CallerMemberName] string strMemberName = "",
                                       [CallerFilePath] string strFileName = "",
                                       [CallerLineNumber] int nLineNumber = 0)
        {
            // Uses the same file and member tagging as LogPortal so the two kinds of entry read
            // alike in the system log.
            DoLogCritical(strText, strFileName + " : " + strMemberName, nLineNumber);
        }



        /// <summary>
        /// Make a connection to Pathfinder.
        /// </summary>
        /// <returns></returns>
        public static bool ConnectToPathfinder()
        {
            // Returns true when the caller now holds a counted connection; every true result must
            // be matched by one DisconnectFromPathfinder call, or the native connection is never
            // closed.
            bool isConnected = false;

            lock (objLock)
            {
                // Only the first caller actually opens the native connection; later callers just
                // bump the shared count, so the library sees one TEVB_Connect no matter how many
                // services use it. The lock makes the check and the increment one step, so two
                // threads cannot both see zero and both connect.
                if (m_nNumConnections == 0)
                {
                    // The count is raised only when the connect succeeds, so a failed first
                    // attempt leaves the count at zero and the next caller tries again from
                    // scratch.
                    if (TryConnect() == Error)
                    {
                        LoggingService.Log.Error($"ConnectToPathfinder - Error connecting");
                    }
                    else
                    {
                        LoggingService.Log.Info($"ConnectToPathfinder - Success connecting");
                        ++m_nNumConnections;
                        isConnected = true;
                    }
                }
                else
                {
                    LoggingService.Log.Info($"ConnectToPathfinder - already connected.");
                    ++m_nNumConnections;
                    isConnected = true;
                }

                // This is logged inside the lock so the count written to the log is the one this
                // call produced.
                LoggingService.Log.Info($"ConnectToPathfinder - num connections = {m_nNumConnections}");
            }
            return isConnected;
        }


        /// <summary>
        /// Wraps the native connect so that any exception thrown during the call, such as the
        /// library file failing to load or an entry point not being found, is logged and turned
        /// into the Error code, leaving ConnectToPathfinder with a single failure path.
        /// </summary>
        private static int TryConnect()
        {
            try
            {
                // Any return value other than Error counts as success for the caller, so NoError
                // and other non-negative codes all lead to a counted connection.
                return Connect();
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error($"Exception during pathfinder connection attempt", ex);
                return Error;
            }
        }

        /// <summary>
        /// Disconnect from Pathfinder
        /// </summary>
        /// <returns></returns>
        public static bool DisconnectFromPathfinder()
        {
            // True when the release was accepted (either the last disconnect or a decrement), and
            // false only when there was nothing to release.
            bool success = false;
            // Uses the same lock as ConnectToPathfinder so that a connect and a disconnect cannot
            // interleave on the shared count.
            lock (objLock)
            {
                // A count at or below zero means a disconnect with no matching successful connect;
                // it is logged and reported as false, and the count is left unchanged rather than
                // driven further negative.
                if (m_nNumConnections <= 0)
                {
                    LoggingService.Log.Error($"DisconnectFromPathfinder - Error - m_nNumConnections = {m_nNumConnections}");
                }
                else if (m_nNumConnections == 1)
                {
                    Disconnect();
                    LoggingService.Log.Info($"DisconnectFromPathfinder - Success disconnecting");
                    m_nNumConnections = 0;
                    success = true;
                }
                else if (m_nNumConnections > 1)
                {
                    LoggingService.Log.Info($"DisconnectFromPathfinder - decrementing number of connections, remaining connected.");
                    --m_nNumConnections;
                    success = true;
                }

                LoggingService.Log.Info($"DisconnectFromPathfinder - num connections = {m_nNumConnections}");
            }
            return success;
        }

    }
}
