/*
 * Saves and restores Pathfinder project settings under a project Id.
 */
using System;

namespace Fenvaza.Pathfinder.Services.ProjectService
{
    public interface IProjectService
    {
        void SaveProject(Guid projectId);
        void RestoreProject(Guid projectId);
    }
}
