/*
 * Runs a one-shot update check and download through Velopack on a background task and exposes its
 * progress as static properties for the UI to poll. CheckForUpdates moves Status from Idle to
 * Checking. The task then either stops at Unavailable or Failed, or goes on to Downloading and
 * then Ready. ApplyUpdate acts only once Ready is reached, reusing the UpdateManager and
 * UpdateInfo that the task stored.
 */
using Myra.Graphics2D.UI;
using System;
using System.Threading.Tasks;
using App.Strings;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace App.Rendering
{
    public static class UpdateChecker
    {
        public enum UpdateStatus
        {
            Idle,
            Checking,
            Unavailable,
            Downloading,
            Ready,
            Failed
        }

        /// <summary>
        /// Both fields are written by the background task and read by ApplyUpdate; each stays null
        /// until the check gets that far.
        /// </summary>
        private static UpdateManager updateManager;
        private static UpdateInfo updateInfo;
        public static bool HasError;
        public static UpdateStatus Status { get; private set; } = UpdateStatus.Idle;
        public static float Progress { get; private set; }
        public static string InstalledVersion { get; private set; } = StringTable.Get_Unknown();
        public static string LatestVersion { get; private set; } = StringTable.Get_Unknown();
        public static string LastErrorMessage { get; private set; } = StringTable.Get_Unknown();

        /// <summary>
        /// HasError is set only when the check step fails, not when the download fails. So Failed
        /// counts as pending only after a download failure.
        /// </summary>
        public static bool IsUpdatePending => !HasError && (Status == UpdateStatus.Ready || Status == UpdateStatus.Failed || Status == UpdateStatus.Downloading);

        public static void CheckForUpdates()
        {
            // Nothing in this class sets Status back to Idle, so only the first call starts a
            // check and every later call returns at once.
            if (Status != UpdateStatus.Idle) return;
            Status = UpdateStatus.Checking;
            Task.Run(async () =>
            {
                // check for update
                try
                {
                    updateManager = new UpdateManager(StringTable.GetString6806());

                    // A copy not installed through Velopack cannot update, so the check stops here
                    // with Unavailable.
                    if (!updateManager.IsInstalled)
                    {
                        Status = UpdateStatus.Unavailable;
                        return;
                    }

                    InstalledVersion = updateManager.CurrentVersion?.ToString() ?? StringTable.Get_Unknown();

                    updateInfo = await updateManager.CheckForUpdatesAsync();
                    // A null result means no newer release was found.
                    if (updateInfo == null)
                    {
                        Status = UpdateStatus.Unavailable;
                        return;
                    }

                    LatestVersion = updateInfo.TargetFullRelease.Version.ToString();
                }
                catch (Exception ex)
                {
                    LastErrorMessage = ex.Message;
                    HasError = true;
                    Status = UpdateStatus.Failed;
                    return;
                }

                // download
                try
                {
                    Status = UpdateStatus.Downloading;
                    // The callback reports a percentage, and dividing by 100 stores a value from 0
                    // to 1, so 45 becomes 0.45.
                    await updateManager.DownloadUpdatesAsync(updateInfo, progress => Progress = progress / 100f);
                    Status = UpdateStatus.Ready;
                }
                catch (Exception ex)
                {
                    LastErrorMessage = ex.Message;
                    Status = UpdateStatus.Failed;
                }
            });
        }

        public static void ApplyUpdate()
        {
            
            // Returns without acting if the download has not finished or either stored object is
            // missing.
            if (Status != UpdateStatus.Ready || updateManager == null || updateInfo == null)
                return;

            updateManager.ApplyUpdatesAndRestart(updateInfo);
        }
    }
}
