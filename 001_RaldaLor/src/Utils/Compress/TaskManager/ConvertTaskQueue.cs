/*
 * Runs conversion tasks one at a time, in the order they were added, on a single BackgroundWorker.
 * taskIDList keeps the order and taskDict maps IDs to waiting tasks; both change only under a lock
 * on taskDict. A task leaves both when it is taken to run, after which only CurrentTask refers to
 * it. Start must be called before anything is processed. The worker then polls every 500 ms and
 * raises FinishedAllTasks each time it empties the queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using RaldaLor.Utils.Compress.FFmpeg;

namespace RaldaLor.Utils.Compress.TaskManager
{
    public class ConvertTaskQueue
    {
        public event EventHandler FinishedAllTasks; //when convert all tasks in queue, this event will be fired.

        Dictionary<string, IConvertTask> taskDict = new Dictionary<string, IConvertTask>();
        List<string> taskIDList = new List<string>();
        BackgroundWorker ConvertWorker;
        AutoResetEvent QueueStatusChangedEvent = new AutoResetEvent(false);
        ManualResetEvent StopProcessEvent = new ManualResetEvent(false);
        IConvertTask CurrentTask = null;

        public int Count
        {
            get
            {
                lock (taskDict)
                {
                    var taskCount = taskDict.Count;

                    // The running task has already left taskDict, so it is counted back in while
                    // converting; for example, 3 waiting plus 1 converting gives 4.
                    if (this.CurrentTask != null)
                    {
                        if (this.CurrentTask.ConvertStatus == ConvertStatusEnum.Converting)
                        {
                            return taskCount + 1;
                        }
                    }

                    return taskCount;
                }
            }
        }

        public void Start()
        {
            var exec = new Action(() =>
            {
                // WaitOne doubles as the 500 ms poll interval and ends the loop once
                // StopProcessEvent is set.
                while (!StopProcessEvent.WaitOne(500))
                {
                    CurrentTask = null;
                    lock (taskDict)
                    {
                        // Jumps to the next poll without raising FinishedAllTasks, so the event
                        // fires only after tasks were actually taken.
                        if (taskDict.Count == 0)
                            continue;
                    }

                    CurrentTask = GetTaskFromQueue();
                    while (CurrentTask != null)
                    {
                        // StartConvert runs on the worker thread, and the next task is taken only
                        // after it returns.
                        CurrentTask.StartConvert();
                        CurrentTask = GetTaskFromQueue();
                    }
                    // Raised on the worker thread with null event arguments.
                    if (FinishedAllTasks != null)
                        FinishedAllTasks(this, null);
                };
            });

            ConvertWorker = new BackgroundWorker();
            ConvertWorker.DoWork += (s1, e1) => { exec(); };
            ConvertWorker.RunWorkerAsync();
        }

        public bool IsTaskInQueue(string taskid)
        {
            lock (taskDict)
            {
                return taskDict.ContainsKey(taskid);
            }
        }

        public void AddTaskToQueue(IConvertTask task)
        {
            // A task whose ID is already waiting is ignored, and its status is left unchanged.
            if (!taskDict.ContainsKey(task.TaskID))
            {
                lock (taskDict)
                {
                    // Every added task is reset to Waiting, even one that has run before.
                    task.ConvertStatus = ConvertStatusEnum.Waiting;
                    taskIDList.Add(task.TaskID);
                    taskDict.Add(task.TaskID, task);
                    QueueStatusChangedEvent.Set();
                }
            }
        }

        private IConvertTask GetTaskFromQueue()
        {
            IConvertTask task = null;
            lock (taskDict)
            {
                string taskid = null;
                if (taskIDList.Count > 0)
                {
                    // The oldest ID is removed first, so tasks run in insertion order; an empty
                    // list returns null, which ends the worker's inner loop.
                    taskid = taskIDList[0];
                    taskIDList.RemoveAt(0);
                    task = taskDict[taskid];
                    taskDict.Remove(taskid);
                }
            }
            return task;
        }

        public void CancelTask(string taskid)
        {
            lock (taskDict)
            {
                if (taskIDList.Contains(taskid))
                {
                    taskIDList.Remove(taskid);
                }
                if (taskDict.ContainsKey(taskid))
                {
                    IConvertTask task = taskDict[taskid];
                    taskDict.Remove(taskid);
                    task.CancelConvert();
                }
            }
            // The running task is no longer in taskDict, so it is found here by comparing IDs.
            if (null != CurrentTask)
            {
                if (CurrentTask.TaskID == taskid)
                {
                    CurrentTask.CancelConvert();
                }
            }
        }

        public void CancelAll()
        {
            lock (taskDict)
            {
                while (true)
                {
                    // GetTaskFromQueue takes the same lock again; Monitor locks are reentrant, so
                    // this does not deadlock, and no task can be added while the queue is being
                    // drained.
                    var task = GetTaskFromQueue();
                    if (task == null) break;
                    task.CancelConvert();
                }
            }
            if (CurrentTask != null)
            {
                CurrentTask.CancelConvert();
                CurrentTask = null;
            }
        }
    }
}
