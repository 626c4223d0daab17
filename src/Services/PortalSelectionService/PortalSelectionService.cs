/*
 * Chooses one of four portal types at construction by probing fixed install paths for a portal
 * DLL, then forwards every operation to that type's static members by name through reflection. The
 * constructor stores the first match in selectedPortal. Each public member calls
 * CheckPortalSelection first, so when nothing matches, construction still succeeds and the failure
 * appears as a FenvazaException on first use. Methods with out parameters pass an object array to
 * Invoke and copy the filled slots back afterwards. The value properties read static fields of the
 * same names, so every portal type must expose matching static member names.
 */
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.PortalSelectionService.Portals;
using System;

namespace Fenvaza.Pathfinder.Services.PortalSelectionService
{
    internal class PortalSelectionService : IPortalSelectionService
    {
        /// <summary>
        /// Holds the chosen portal type, or null when no probed path exists; only the constructor
        /// sets it, and nothing changes it afterwards.
        /// </summary>
        private Type selectedPortal;
        public PortalSelectionService()
        {
            SelectPortal();
        }

        /// <summary>
        /// Paths are checked in a fixed order and the first one that exists wins, so with several
        /// installations present the earlier check decides. For example, if both the TE Portal
        /// TEPortal64.dll and the GDI TEPortal.dll exist, Portal_PF14 is chosen. When none exist,
        /// selectedPortal stays null and nothing is thrown here.
        /// </summary>
        private void SelectPortal()
        {
            Log.Info("Checking for TEPortal dll in known Pathfinder /GDI installation paths...");
      
            Log.Info(@"Checking if file exists C:\Program Files\Thermo Scientific\Pathfinder\TE Portal\TEPortal.dll...");
            if (System.IO.File.Exists(@"C:\Program Files\Thermo Scientific\Pathfinder\TE Portal\TEPortal.dll"))
            {
                Log.Info(@"File exists. Selecting Portal_PF2x");
                selectedPortal = typeof(Portal_PF2x);
                return;
            }
            
            Log.Info(@"Checking if file exists C:\Program Files (x86)\Thermo Scientific\Pathfinder\TE Portal\TEPortal64.dll...");
            if (System.IO.File.Exists(@"C:\Program Files (x86)\Thermo Scientific\Pathfinder\TE Portal\TEPortal64.dll"))
            {
                Log.Info(@"File exists. Selecting Portal_PF14");
                selectedPortal = typeof(Portal_PF14);
                return;
            }

            Log.Info(@"Checking if file exists C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal.dll...");
            if (System.IO.File.Exists(@"C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal.dll"))
            {
                Log.Info(@"File exists. Selecting Portal_GDI2x");
                selectedPortal = typeof(Portal_GDI2x);
                return;
            }

            Log.Info(@"Checking if file exists C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal64.dll...");
            if (System.IO.File.Exists(@"C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal64.dll"))
            {
                Log.Info(@"File exists. Selecting Portal_GDI14");
                selectedPortal = typeof(Portal_GDI14);
                return;
            }
        }

        /// <summary>
        /// Every public member runs this guard before reflecting, so a missing installation
        /// surfaces as a FenvazaException instead of a null reference on selectedPortal.
        /// </summary>
        private void CheckPortalSelection()
        {
            if (selectedPortal == null)
            {
                throw new FenvazaException("No Pathfinder or Pathfinder GDI installation found");
            }
        }
        public bool ConnectToPathfinder()
        {
            CheckPortalSelection();
            // GetMethod finds a public method by name, and Invoke with a null target calls it as a
            // static method; the boxed result is then cast to the interface's return type.
            return (bool)selectedPortal.GetMethod("ConnectToPathfinder").Invoke(null, null);
        }

        public int SIAcqRunning(out int status)
        {
            CheckPortalSelection();
            // A one-slot array stands in for the out parameter: Invoke writes the callee's out
            // value back into parameters[0], which is read after the call.
            object[] parameters = new object[1];
            object result = selectedPortal.GetMethod("SIAcqRunning").Invoke(null, parameters);
            status = (int)parameters[0];
            return (int)result;
        }

        public int StartSIAcq()
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("StartSIAcq").Invoke(null, null);
        }

        public int StopSIAcq()
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("StopSIAcq").Invoke(null, null);
        }

        public int RetrieveSIParameters()
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("RetrieveSIParameters").Invoke(null, null);
        }

        public int SetSIParameter(int iCode, int iValue)
        {
            CheckPortalSelection();
            // Arguments are boxed in declaration order and must match the portal method's
            // parameters, since the method is looked up by name alone.
            return (int)selectedPortal.GetMethod("SetSIParameter").Invoke(null, new object[] { iCode, iValue });
        }

        public int LoadSIParameters()
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("LoadSIParameters").Invoke(null, null);
        }

        public int SetBaseName(string strName)
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("SetBaseName").Invoke(null, new object[] { strName });
        }

        public int SaveMapFiles(string strDestinationFolderName)
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("SaveMapFiles").Invoke(null, new object[] { strDestinationFolderName });
        }

        public int GetCompletedAcqStatus(out int nAcquiring, out int nTerminationState, out int nHowTerminated)
        {
            CheckPortalSelection();
            // The three slots map in order to nAcquiring, nTerminationState and nHowTerminated,
            // and each is copied out of the array after Invoke fills it.
            object[] parameters = new object[3];
            object result = selectedPortal.GetMethod("GetCompletedAcqStatus").Invoke(null, parameters);
            nAcquiring = (int)parameters[0];
            nTerminationState = (int)parameters[1];
            nHowTerminated = (int)parameters[2];
            return (int)result;
        }

        public int GetSIParameter(int iCode, out int pvalue)
        {
            CheckPortalSelection();
            // Slot 0 carries iCode and slot 1 is a null placeholder for the out value; Invoke
            // fills it, so pvalue is read from parameters[1].
            object[] parameters = new object[] { iCode, null };
            object result = selectedPortal.GetMethod("GetSIParameter").Invoke(null, parameters);
            pvalue = (int)parameters[1];
            return (int)result;
        }

        public bool DisconnectFromPathfinder()
        {
            CheckPortalSelection();
            return (bool)selectedPortal.GetMethod("DisconnectFromPathfinder").Invoke(null, null);
        }

        public int IsDetectorReady()
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("IsDetectorReady").Invoke(null, null);
        }

        public int GetImageParameter(int iCode, out int pvalue)
        {
            CheckPortalSelection();
            // Uses the same layout as GetSIParameter: slot 0 carries iCode and slot 1 receives the
            // out value.
            object[] parameters = new object[] { iCode, null };
            object result = selectedPortal.GetMethod("GetImageParameter").Invoke(null, parameters);
            pvalue = (int)parameters[1];
            return (int)result;
        }

        public int TEVB_CheckLicenseKey(int nLicenseKeyOption)
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("TEVB_CheckLicenseKey").Invoke(null, new object[] { nLicenseKeyOption });
        }

        public void LogPortal(string strText, string strMemberName = "", string strFileName = "", int nLineNumber = 0)
        {
            CheckPortalSelection();
            // The caller-info arguments are forwarded exactly as given, so all four values reach
            // the portal's LogPortal even when left at their defaults.
            selectedPortal.GetMethod("LogPortal").Invoke(null, new object[] { strText, strMemberName, strFileName, nLineNumber });
        }

        public void LogCritical(string strText, string strMemberName = "", string strFileName = "", int nLineNumber = 0)
        {
            CheckPortalSelection();
            selectedPortal.GetMethod("LogCritical").Invoke(null, new object[] { strText, strMemberName, strFileName, nLineNumber });
        }

        public int SaveProjectSettings(string strName)
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("SaveProjectSettings").Invoke(null, new object[] { strName });
        }

        public int GetSaveProjectSettingsStatus(out int pnStatus)
        {
            CheckPortalSelection();
            // A single out slot holds the save status; ProjectService polls this method until the
            // value differs from SaveProjectSettingsNotDone.
            object[] parameters = new object[1];
            object result = selectedPortal.GetMethod("GetSaveProjectSettingsStatus").Invoke(null, parameters);
            pnStatus = (int)parameters[0];
            return (int)result;
        }

        public int RestoreProjectSettings(string strName)
        {
            CheckPortalSelection();
            return (int)selectedPortal.GetMethod("RestoreProjectSettings").Invoke(null, new object[] { strName });
        }
        /// <summary>
        /// Each of these properties reads the static field of the same name from the selected type
        /// on every access, so codes such as Error and NoError come from whichever portal was
        /// chosen.
        /// </summary>
        public int Error
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("Error").GetValue(null);
            }
        }
        public int NoError
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("NoError").GetValue(null);
            }
        }
        public int SINumFrames
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("SINumFrames").GetValue(null);
            }
        }
        public int SIXRes
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("SIXRes").GetValue(null);
            }
        }
        public int SIYRes
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("SIYRes").GetValue(null);
            }
        }
        public int ImageXRes
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("ImageXRes").GetValue(null);
            }
        }
        public int ImageYRes
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("ImageYRes").GetValue(null);
            }
        }
        public int TerminationStateUnsuccessful
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("TerminationStateUnsuccessful").GetValue(null);
            }
        }
        public int HowTerminatedAborted
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("HowTerminatedAborted").GetValue(null);
            }
        }
        public int SIOverlayMapsOnGrey
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("SIOverlayMapsOnGrey").GetValue(null);
            }
        }
        /// <summary>
        /// The three SaveProjectSettings values are the states reported by
        /// GetSaveProjectSettingsStatus. ProjectService loops while the status equals NotDone, then
        /// treats DoneOK and DoneCancel as success and any other value as failure.
        /// </summary>
        public int SaveProjectSettingsNotDone
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("SaveProjectSettingsNotDone").GetValue(null);
            }
        }
        public int SaveProjectSettingsDoneOK
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("SaveProjectSettingsDoneOK").GetValue(null);
            }
        }
        public int SaveProjectSettingsDoneCancel
        {
            get
            {
                CheckPortalSelection();
                return (int)selectedPortal.GetField("SaveProjectSettingsDoneCancel").GetValue(null);
            }
        }
    }
}
