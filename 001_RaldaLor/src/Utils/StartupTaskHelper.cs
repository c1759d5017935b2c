using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;

namespace RaldaLor.Utils
{
    /// <summary>
    /// The package manifest's startup task with the given id (StartupTask). Without package
    /// identity, or without such a task, it is off and cannot be enabled.
    /// </summary>
    public class StartupTaskHelper
    {
        private readonly string taskId;
        private StartupTaskState state = StartupTaskState.Disabled;
        private bool found;

        /// <summary>
        /// Reads the task state at once, so IsStartupTaskEnabled holds the real state right after
        /// construction.
        /// </summary>
        public StartupTaskHelper(string taskId)
        {
            this.taskId = taskId;
            try
            {
                RefreshAsync().Wait();
            }
            catch (Exception)
            {
            }
        }

        public bool IsStartupTaskEnabled
        {
            get { return found && (state == StartupTaskState.Enabled || state == StartupTaskState.EnabledByPolicy); }
        }

        /// <summary>
        /// False when the user turned the task off in Task Manager / Settings or a policy blocks it:
        /// then only the user can turn it back on.
        /// </summary>
        public bool IsStartupTaskCanEnable
        {
            get { return found && (state == StartupTaskState.Disabled || IsStartupTaskEnabled); }
        }

        public async Task RefreshAsync()
        {
            var task = await GetTaskAsync().ConfigureAwait(false);
            found = task != null;
            if (task != null)
            {
                state = task.State;
            }
        }

        public async Task EnableAsync()
        {
            var task = await GetTaskAsync().ConfigureAwait(false);
            found = task != null;
            if (task != null)
            {
                state = task.State == StartupTaskState.Disabled ? await task.RequestEnableAsync().AsTask().ConfigureAwait(false) : task.State;
            }
        }

        public async Task DisableAsync()
        {
            var task = await GetTaskAsync().ConfigureAwait(false);
            found = task != null;
            if (task != null)
            {
                if (task.State == StartupTaskState.Enabled)
                {
                    task.Disable();
                }
                state = task.State;
            }
        }

        private async Task<StartupTask> GetTaskAsync()
        {
            try
            {
                return await StartupTask.GetAsync(taskId).AsTask().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
