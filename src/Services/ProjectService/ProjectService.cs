using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.Services.ConnectionService;
using System;
using Fenvaza.Pathfinder.Services.PortalSelectionService;
using System.Threading;

namespace Fenvaza.Pathfinder.Services.ProjectService
{
    /// <summary>
    /// Service to access <see cref="ProjectService"/> and <see cref="ProjectSettingsService"/>
    /// 
    /// A project has the following settings:
    ///     - Portal Settings
    ///     - Workflow Steps and Parameters
    /// </summary>
    public class ProjectService : IProjectService
    {
        private IConnectionService ConnectionService => FenvazaServices.GetService<IConnectionService>();
        private IPortalSelectionService portalSelectionService => FenvazaServices.GetService<IPortalSelectionService>();

        private string GetProjectName(Guid projectId)
        {
            // Save and restore use this same name, so a project saved for an id is restored only
            // by that same id.
            return $"Fenvaza.{projectId}";
        }

        /// <summary>
        /// Show the save settings dialog.
        /// </summary>
        public void SaveProject(Guid projectId)
        {
            var projectName = GetProjectName(projectId);

            // Starting from the not-done value makes the wait loop poll at least once after the
            // dialog is launched.
            var saveProjectSettingsStatus = portalSelectionService.SaveProjectSettingsNotDone;

            // The connection check comes after reading the status constant, so a missing
            // installation fails before the connection error.
            if (!ConnectionService.IsConnected)
                throw new FenvazaException("Not connected to Pathfinder");

            Log.Info($"Configure - calling SaveProjectSettings('{projectName}')");
            if (portalSelectionService.SaveProjectSettings(projectName) ==
                portalSelectionService.Error)
            {
                Log.Info("Configure - launching SaveProjectSettings dialog failed\n");
                throw new FenvazaException("Error in saving Pathfinder settings.");
            }
            Log.Info("Configure - launching SaveProjectSettings dialog succeeded.  Waiting...");

            // No timeout: if the status never leaves not-done, this polls every 250 ms forever.
            while (saveProjectSettingsStatus == portalSelectionService.SaveProjectSettingsNotDone)
            {
                Thread.Sleep(250);
                // The return code of the status query is ignored; only the out status drives the
                // loop.
                portalSelectionService.GetSaveProjectSettingsStatus(out saveProjectSettingsStatus);
            }
            Log.Info("Configure - launching SaveProjectSettings dialog succeeded.  Done.");

            if (saveProjectSettingsStatus == portalSelectionService.SaveProjectSettingsDoneOK)
            {
                Log.Info("Configure - save project settings OK");
            }
            else if (saveProjectSettingsStatus == portalSelectionService.SaveProjectSettingsDoneCancel)
            {
                Log.Info("Configure - save project settings canceled");
            }
            else
            {
                throw new FenvazaException("Error in saving Pathfinder project settings");
            }
        }

        /// <summary>
        /// Restore a named project.
        /// </summary>
        /// <remarks>
        /// <para>A project is a named grouping of pathfinder imaging modes / templates. The project name is typically layer to be
        /// the acquisition method name but its configured via <see cref="SaveProject(Guid)"/>.  The project contains settings 
        /// to be restored into GDI which include:
        /// <list type="bullet">
        ///     <item><description>Workflow step template and all settings for that step. Such as the "StepExecutionMode"</description></item>
        ///     <item><description>Portal configuration settings. E.g. number of laser shots to fire per position &amp; frequency</description></item>
        /// </list>
        /// </para>
        /// </remarks>
        /// <param name="projectId">The identifier of the named project</param>
        public void RestoreProject(Guid projectId)
        {
            var projectName = GetProjectName(projectId);
            Log.Info($"RestoreProjectSettings for project '{projectName}'");
            // Anything but the portal's NoError value is a failure, unlike SaveProject, which
            // tests only for its Error value.
            if (portalSelectionService.RestoreProjectSettings(projectName) != 
                portalSelectionService.NoError)
            {
                throw new FenvazaException($"Failed to restore Pathfinder project (Acquisition settings) '{projectName}'");
            }
        }
    }
}
