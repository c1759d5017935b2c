/*
 * Wraps an asynchronous delegate as a WPF command that also raises PropertyChanged. ExecuteAsync
 * runs the delegate when CanExecute allows, stores the returned task in ExecutionTask, and
 * SetAndNotifyOnCompletion awaits it so IsRunning and CanExecuteChanged are raised again once it
 * finishes. CanExecute consults only the optional check delegate, not IsRunning.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RaldaLor.Utils
{
    public sealed class AsyncRelayCommand : ICommand, INotifyPropertyChanged
    {
        private readonly Func<Task> func;
        private readonly Func<bool> check;
        private Task executionTask;


        public AsyncRelayCommand(Func<Task> func)
        {
            this.func = func;
        }

        public AsyncRelayCommand(Func<Task> func, Func<bool> check) : this(func)
        {
            this.check=check;
        }

        public Task ExecutionTask
        {
            get => executionTask;
            private set
            {
                SetAndNotifyOnCompletion(ref executionTask, value, () => executionTask,
                    _ =>
                    {
                        OnPropertyChanged(nameof(IsRunning));
                        NotifyCanExecuteChanged();
                    });
                OnPropertyChanged(nameof(IsRunning));
            }
        }
        public bool IsRunning => ExecutionTask?.IsCompleted == false;

        /// <summary>
        /// Raises change notification for the property named by propName, here ExecutionTask, when
        /// a different task is stored; the await runs in a local async void that swallows
        /// exceptions, so a faulted task never rethrows here.
        /// </summary>
        private void SetAndNotifyOnCompletion<TTask>(ref TTask task, TTask value, Func<TTask> taskGetter, Action<TTask> callback, [CallerMemberName] string propName = "") where TTask : Task
        {
            if (task == value)
            {
                return;
            }
            // value holds the incoming task, so the branch depends on whether the new task has
            // already finished. Null counts as finished.
            task = value;
            OnPropertyChanged(propName);

            if (value?.IsCompleted ?? true)
            {
                callback(value);
            }
            else
            {
                async void AwaitCompletionAndNotify()
                {
                    try
                    {
                        await value;
                    }
                    catch
                    {
                    }

                    // Skips the second notification when a newer task has replaced this one in the
                    // meantime.
                    if (value == taskGetter())
                    {
                        OnPropertyChanged(propName);
                    }

                    callback(value);
                }

                AwaitCompletionAndNotify();
                // Runs the callback right away as well, so IsRunning and CanExecuteChanged fire
                // while the task is still running and again after it ends.
                callback(value);
            }
        }
        private void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #region ICommand
        public event EventHandler CanExecuteChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool CanExecute(object parameter)
        {
            if (check == null)
            {
                return true;
            }

            return check();
        }

        /// <summary>
        /// Fire and forget: the task is not awaited here, so failures show only through
        /// ExecutionTask.
        /// </summary>
        public void Execute(object parameter)
        {
            ExecuteAsync(parameter);
        }

        /// <summary>
        /// Returns a completed task without calling func when CanExecute is false; an exception
        /// func throws before returning its task reaches the caller.
        /// </summary>
        public Task ExecuteAsync(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return Task.CompletedTask;
            }

            return ExecutionTask = func();
        }
        #endregion
    }

}
