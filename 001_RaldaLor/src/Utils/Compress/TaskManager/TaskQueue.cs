/*
 * Queues VideoConvertTask objects and converts them one after another, in the order they were
 * added, on a single BackgroundWorker. The ID list fixes the order and the dictionary holds the
 * tasks still waiting; both change only under a lock on taskDict. Dequeuing removes a task from
 * both, leaving CurrentTask as the only reference while it runs. Nothing runs until Start is
 * called. After that the worker checks for work every 500 ms and raises FinishedAllTasks whenever
 * it has drained the queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RaldaLor.Utils.Compress.FFmpeg;

namespace RaldaLor.Utils.Compress.TaskManager
{
    public class TaskQueue
    {
        public event EventHandler FinishedAllTasks; //when convert all tasks in queue, this event will be fired.

        Dictionary<string, VideoConvertTask> taskDict = new Dictionary<string, VideoConvertTask>();
        List<string> taskIDList = new List<string>();
        BackgroundWorker ConvertWorker;
        AutoResetEvent QueueStatusChangedEvent = new AutoResetEvent(false);
        ManualResetEvent StopProcessEvent = new ManualResetEvent(false);
        VideoConvertTask CurrentTask = null;

        public int Count
        {
            get
            {
                lock (taskDict)
                {
                    var taskCount = taskDict.Count;

                    // Dequeued tasks are not in taskDict, so a converting CurrentTask adds one;
                    // for example, 2 waiting plus 1 converting gives 3.
                    if (this.CurrentTask!=null)
                    {
                        if (this.CurrentTask.ConvertStatus==ConvertStatusEnum.Converting)
                        {
                            return taskCount + 1;
                        }
                    }
                  
                    return taskCount; ;
                }
            }
        }

        public void Start()
        {
            var exec = new Action(() =>
            {
                // The 500 ms wait is the poll delay; the loop ends only when StopProcessEvent is
                // signalled.
                while (!StopProcessEvent.WaitOne(500))
                {
                    // Cleared on every poll, so Count and CancelTask never treat a finished task
                    // as current.
                    CurrentTask = null;
                    lock (taskDict)
                    {
                        // An empty queue goes straight to the next poll and skips
                        // FinishedAllTasks.
                        if (taskDict.Count == 0)
                            continue;
                    }

                  CurrentTask = GetTaskFromQueue();
                    while (CurrentTask != null)
                    {
                        // Blocks the worker until this task returns; tasks added in the meantime
                        // are picked up by this inner loop without waiting for the next poll.
                        CurrentTask.StartConvert();
                        CurrentTask = GetTaskFromQueue();
                    }
                    // Fires on the worker thread with null EventArgs, once per drained batch.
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

        public void AddTaskToQueue(VideoConvertTask task)
        {
            // Duplicate IDs are ignored, so the first task added with an ID keeps its place.
            if (!taskDict.ContainsKey(task.TaskID))
            {
                lock (taskDict)
                {
                    // Status becomes Waiting as the task enters the queue.
                    task.ConvertStatus = ConvertStatusEnum.Waiting;
                    taskIDList.Add(task.TaskID);
                    taskDict.Add(task.TaskID, task);
                    QueueStatusChangedEvent.Set();
                }
            }
        }

        private VideoConvertTask GetTaskFromQueue()
        {
            VideoConvertTask task = null;
            lock (taskDict)
            {
                string taskid = null;
                if (taskIDList.Count > 0)
                {
                    // Index 0 is the oldest entry, which gives first-in, first-out order; an empty
                    // list returns null, and that ends the worker's inner loop.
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
                    VideoConvertTask task = taskDict[taskid];
                    taskDict.Remove(taskid);
                    // Cancelled after removal, so the worker can no longer dequeue it.
                    task.CancelConvert();
                }
            }
            // Checked outside the lock because the running task sits in neither collection.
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
                    // GetTaskFromQueue locks taskDict again on the same thread, which Monitor
                    // allows; holding the lock keeps additions out until every waiting task has
                    // been cancelled.
                    var task = GetTaskFromQueue();
                    if (task == null) break;
                    task.CancelConvert();
                }
            }
            if (CurrentTask != null)
            {
                CurrentTask.CancelConvert();
                // Cleared at once rather than at the worker's next poll.
                CurrentTask = null;
            }
        }
    }
}
