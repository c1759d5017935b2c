/*
 * Holds one video compression job and runs it through FFConverter on a BackgroundWorker. The job's
 * Source, Target and CompressFormatInfo settings become an FFmpeg argument string. StartConvert is
 * the blocking entry point: it marks the task Converting, calls Transcode and waits on
 * ConvertFinishEvent, which the worker's completion handler or CancelConvert later sets. The
 * worker writes its outcome back into ConvertSucceeded, ConvertStatus and Target, and their
 * setters raise PropertyChanged so bound WPF views refresh progress, result and button state.
 * UpdateCompressPercentage rescales the expected size and bitrate, and ToXmlNode and FromXml save
 * and restore a task as XML.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows;
using System.Xml;
using RaldaLor.Utils.Compress.FFmpeg;
using RaldaLor.Utils.Compress.TaskManager;
using System.Threading;
using System.IO;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    public class VideoCompressTask : INotifyPropertyChanged, IConvertTask
    {
        private string _taskname;
        public string TaskName
        {
            get
            {
                return _taskname;
            }
            set
            {
                if (_taskname != value)
                {
                    _taskname = value;
                    NotifyPropertyChanged("TaskName");
                }
            }
        }

        private string _videoname;
        public string VideoName
        {
            get { return _videoname; }
            set
            {
                if (_videoname != value)
                {
                    _videoname = value;
                    NotifyPropertyChanged("VideoName");
                }
            }
        }

        public const string PreviewImagePrefix = "vcp_";

        /// <summary>
        /// Supplies the input path, file size, duration and resolution read by
        /// UpdateCompressPercentage and Transcode, so it must be set before either is called.
        /// </summary>
        public VideoFormat Source
        {
            get;
            set;
        }

        private VideoFormat _target;
        public VideoFormat Target
        {
            get
            {
                return _target;
            }
            // Only a whole assignment raises these notices, so UpdateCompressPercentage and the
            // worker build a modified clone and assign it back instead of editing Target in place.
            set
            {
                _target = value;
                NotifyPropertyChanged("Target");
                NotifyPropertyChanged("TargetResolutionStr");
                NotifyPropertyChanged("EstimationSize");
            }
        }

        public CompressFormat CompressFormatInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Video bitrate in kilobits per second, emitted as -b:v; zero makes Transcode use
        /// constant-quality -crf mode instead.
        /// </summary>
        public int TargetBitrateKB
        {
            get;
            set;
        }
        /// <summary>
        /// Share of the source size to keep, stored as the complement of the reduction percent
        /// handed to UpdateCompressPercentage.
        /// </summary>
        public int TargetPercent { get; set; }
        public CompressResolution TargetResolution { get; set; }

        public event EventHandler<string> ConvertFinished;

        public string EstimationSize
        {
            get
            {
                // Target.FileSize is in bytes, and dividing by 1024 twice gives MB. Sizes above 10
                // MB are shown whole and smaller ones to one decimal: 15,728,640 bytes gives "15
                // MB", and 5,500,000 bytes (about 5.245) gives "5.2 MB".
                double sizeInMB = Target.FileSize / 1024.0 / 1024.0;
                if (sizeInMB > 10.0)
                {
                    sizeInMB = Math.Round(sizeInMB);
                }
                else
                {
                    sizeInMB = Math.Round(sizeInMB, 1);
                }
                return string.Format("{0} MB", (sizeInMB));
            }
        }

        public void ClearPreviewImage()
        {
            Logger.Debug("ClearPreviewImage()");
            // Only the file is removed; Target keeps its PreviewImagePath, and a failed delete is
            // logged rather than thrown.
            if (File.Exists(this.Target.PreviewImagePath))
            {
                Logger.Debug("Remove Image. PreviewImagePath:" + this.Target.PreviewImagePath);
                try
                {
                    File.Delete(this.Target.PreviewImagePath);
                }
                catch (Exception ex)
                {
                    Logger.Error("Remove Image Error. " + ex.Message);
                }
            }
        }

        public string TaskID { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public void CancelConvert()
        {
            // A Waiting task has no encoder running yet, so it just returns to Ready; Ready and
            // Finished tasks are left as they are.
            if (this.ConvertStatus == ConvertStatusEnum.Waiting)
            {
                this.ConvertStatus = ConvertStatusEnum.Ready;
            }
            else if (this.ConvertStatus == ConvertStatusEnum.Converting)
            {
                // The flag is set before the process is killed so that, when the worker's wait on
                // the converter task returns, it takes the cancelled branch instead of recording a
                // result.
                IsCancelled = true;
                FFConverter.KillConvertProcess(TaskID);
                this.ConvertStatus = ConvertStatusEnum.Ready;
                // Releases a caller blocked in StartConvert at once instead of waiting for the
                // worker to wind down.
                this.ConvertFinishEvent.Set();
                Progress = 0;
            }
        }

        public event EventHandler<ConvertStatus> TaskConvertStatusUpdate;

        public void UpdateCompressPercentage(int newPercent)
        {
            // newPercent is the reduction, and a repeated value returns early. Because
            // TargetPercent starts at 0, a first call with 100 also returns without changing
            // anything.
            if (100 - TargetPercent == newPercent)
                return;

            TargetPercent = 100 - newPercent;
            // The clone is edited and then assigned back so the Target setter fires and
            // EstimationSize is re-read.
            VideoFormat videoFormat = Target.Clone() as VideoFormat;
            videoFormat.FileSize = Source.FileSize * TargetPercent / 100;
            // Spreads the kept bits over the whole duration, which must be nonzero. Example: a
            // 104,857,600-byte source with newPercent 30 keeps 70%, so FileSize becomes
            // 73,400,320. Bits divided by 1024 is 819,200, times 70/100 is 573,440, and over 60
            // seconds that is 9,557 kbps after truncation.
            TargetBitrateKB = (int)(Source.FileSize * 8 / 1024.0 * TargetPercent / 100 / Source.Duration.TotalSeconds);
            Target = videoFormat;
        }

        public bool StartConvert()
        {
            // Refuses a task that is already converting or already has a result, which includes
            // every task restored by FromXml.
            if (ConvertStatus == ConvertStatusEnum.Finished || ConvertStatus == ConvertStatusEnum.Converting)
                return false;

            ConvertStatus = ConvertStatusEnum.Converting;

            // Clears any signal left on the auto-reset event by an earlier run, so WaitOne below
            // waits for this run only.
            ConvertFinishEvent.Reset();

            Transcode();
            // Blocks the calling thread until the worker's completion handler or CancelConvert
            // sets the event, then reports true whether the run succeeded, failed or was
            // cancelled.
            ConvertFinishEvent.WaitOne();

            return true;
        }

        FFConverter _fFConverter;
        /// <summary>
        /// Builds the argument string and starts the encode on a worker thread without waiting;
        /// StartConvert adds the blocking.
        /// </summary>
        public void Transcode()
        {
            // One FFConverter is created on first use and reused by later runs of this task.
            if (_fFConverter == null)
            {
                _fFConverter = new FFConverter();
            }

            Logger.Debug("Transcode() inputFile: " + Source.FilePath);
            string inputFile = Source.FilePath;
            string extName = CompressFormatInfo.Ext;

            string frmt = CompressFormatInfo.FF_Fmt;

            Logger.Debug("ext: " + extName + ", FF format:" + frmt);
            string parameters = "";
            // Starts with the container format as -f. Rate control is later prepended and
            // format-specific extras appended, so the final order is rate, -f, -vf, extras.
            if (!string.IsNullOrEmpty(frmt))
            {
                parameters += " -f " + frmt + " ";
            }
            // A target width of 0 means keep the source resolution, so no scale or pad filter is
            // added.
            if (Target.Resolution.Width != 0)
            {
                double sourceRatio = Source.Resolution.Ratio;
                double targetRatio = Target.Resolution.Ratio;
                int newWidth;
                int newHeight;
                int newX = 0;
                int newY = 0;
                Logger.Debug(string.Format("SourceRatio:{0} TargetRatio:{1}", sourceRatio, targetRatio));
                // Fits the source inside the target box without changing its shape, then centres
                // it with black bars. Example, for a 1920x1080 source and 640x640 target taking
                // this branch: newWidth 640, newHeight 1080*640/1920 = 360, newY (640-360)/2 =
                // 140.
                if (sourceRatio > targetRatio)
                {
                    newWidth = Target.Resolution.Width;
                    newHeight = Source.Resolution.Height * newWidth / Source.Resolution.Width;

                    newX = 0;
                    newY = (Target.Resolution.Height - newHeight) / 2;
                    Logger.Debug(string.Format("newWidth:{0}, newHeight:{1}, newX:{2}, newY:{3}", newWidth, newHeight, newX, newY));
                }
                else
                {
                    // Here the height is fixed instead. For a 720x1280 source into 1280x720:
                    // newHeight 720, newWidth 720*720/1280 = 405, newX (1280-405)/2 = 437 with
                    // integer division.
                    newHeight = Target.Resolution.Height;
                    newWidth = Source.Resolution.Width * newHeight / Source.Resolution.Height;

                    newY = 0;
                    newX = (Target.Resolution.Width - newWidth) / 2;
                    Logger.Debug(string.Format("newWidth:{0}, newHeight:{1}, newX:{2}, newY:{3}", newWidth, newHeight, newX, newY));
                }
                // For the first example this yields "scale=640:360,pad=640:640:0:140:black",
                // quoted so the filter chain stays a single argument.
                string vf = string.Format("\"scale={0}:{1},pad={2}:{3}:{4}:{5}:black\"", newWidth, newHeight, Target.Resolution.Width, Target.Resolution.Height, newX, newY);
                parameters += " -vf " + vf;
                if (TargetBitrateKB != 0)
                {
                    Logger.Debug(string.Format("TargetBitrateKB:{0} kbps", TargetBitrateKB));
                    // Prepended, so rate control precedes the -f and -vf options on the command
                    // line.
                    parameters = string.Format(" -b:v {0}k ", TargetBitrateKB) + parameters;
                }
                else
                {
                    parameters = string.Format(" -crf {0}", VideoEncoding.CRF) + parameters;
                }

                if (!string.IsNullOrEmpty(CompressFormatInfo.Parameters))
                {
                    parameters += CompressFormatInfo.Parameters;
                }
            }
            else
            {
                if (TargetBitrateKB != 0)
                {
                    Logger.Debug(string.Format("TargetBitrateKB:{0}kbps", TargetBitrateKB));
                    parameters = string.Format(" -b:v {0}k ", TargetBitrateKB) + parameters;
                }
                else
                {
                    // The returned bitrate is not used here; only VideoEncoding.CRF reaches the
                    // command line.
                    VideoEncoding.CalculateBitrateKB(Target.VideoType, Target.Framerate, Source.Resolution.Width, Source.Resolution.Height);
                    parameters = string.Format(" -crf {0} ", VideoEncoding.CRF) + parameters;
                }

                if (!string.IsNullOrEmpty(CompressFormatInfo.Parameters))
                {
                    parameters += CompressFormatInfo.Parameters;
                }
            }

            Logger.Debug("Convert Parameters: " + parameters);

            _fFConverter.ConvertStatusUpdate += new EventHandler<ConvertStatus>(_fFConverter_ConvertStatusUpdate);
            
            ConvertStatus = ConvertStatusEnum.Converting;

            // Handed to the converter together with TaskID, which CancelConvert also uses to find
            // the process to kill.
            string sourceFileName = Path.GetFileNameWithoutExtension(Source.FilePath);

            Action<string, string, string> exec = (file, param, ext) =>
            {
                // Blocks this worker thread until the converter's task completes, either normally
                // or because CancelConvert killed the process.
                var task = _fFConverter.ConvertVideoFile(file, this.TaskID, sourceFileName, param, ext);
                task.Wait();
                if (!IsCancelled)
                {
                    Logger.Debug("Convert Task <" + TaskName + "> finished.");

                    OutputPackage outputInfo = task.Result;
                    if (outputInfo.Success)
                        ConvertSucceeded = ConvertResultEnum.Success;
                    else
                        ConvertSucceeded = ConvertResultEnum.Failure;

                    Logger.Debug(string.Format("ConvertSucceeded: {0}", outputInfo.Success));
                    // Setting Finished raises ConvertFinished immediately, so its handlers run
                    // before Target is replaced with the output below.
                    ConvertStatus = ConvertStatusEnum.Finished;
                    if (outputInfo.Success)
                    {
                        string outputFile = outputInfo.OutputFile;

                        Logger.Debug(string.Format("OutputFile:{0}, size:{1}", outputInfo.OutputFile, outputInfo.FileLength));

                        // The result is a clone of the requested format carrying the real output
                        // path and byte length, so EstimationSize now reports the actual size.
                        VideoFormat videoOutput = (VideoFormat)Target.Clone();
                        videoOutput.FilePath = outputFile;
                        videoOutput.FileSize = outputInfo.FileLength;
                        // A width of 0 meant keep the source resolution; copying it in gives the
                        // result concrete dimensions.
                        if (videoOutput.Resolution.Width == 0)
                        {
                            videoOutput.Resolution.Width = Source.Resolution.Width;
                            videoOutput.Resolution.Height = Source.Resolution.Height;
                        }

                        Target = videoOutput;
                    }
                    else
                    {
                        Logger.Debug("Failed to Convert.");
                        // Failure is marked by an empty FilePath on the existing Target, edited in
                        // place, so no Target notification is raised.
                        Target.FilePath = string.Empty;
                    }
                }
                else
                {
                    Logger.Debug("Convert Task <" + TaskName + "> Cancelled.");
                    // Clearing the flag lets the task be started again; CancelConvert has already
                    // set Ready and released the waiter.
                    IsCancelled = false;
                    ConvertStatus = ConvertStatusEnum.Ready;
                    Progress = 0;
                }
            };

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                exec(inputFile, parameters, extName);
            };
            bgWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                // Normally this releases StartConvert. The cancelled branch of exec clears
                // IsCancelled before this handler runs, so after a cancel the event is set again
                // with no waiter, and StartConvert's Reset discards that signal.
                if (!IsCancelled)
                {
                    this.ConvertFinishEvent.Set();
                }
            };
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Relays the converter's status reports to this task's subscribers with the task as
        /// sender.
        /// </summary>
        private void _fFConverter_ConvertStatusUpdate(object sender, ConvertStatus e)
        {
            if (TaskConvertStatusUpdate != null)
                TaskConvertStatusUpdate(this, e);
        }

        public bool IsCancelled { get; set; }

        /// <summary>
        /// Auto-reset: one Set releases a single WaitOne and then clears itself.
        /// </summary>
        public AutoResetEvent ConvertFinishEvent = new AutoResetEvent(false);

        /// <summary>
        /// Stored one above the reported value: Progress = 50 keeps 51, capped at 101, and
        /// ProgressPercentage subtracts the 1 again to give "50%". The initial 1 therefore reads as
        /// "0%".
        /// </summary>
        private int _progress = 1;

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress != value)
                {
                    _progress = value + 1;
                    if (_progress > 101)
                        _progress = 101;
                    NotifyPropertyChanged("Progress");
                    NotifyPropertyChanged("ProgressPercentage");
                }
            }
        }

        public string ProgressPercentage
        {
            get
            {
                return string.Format("{0}%", _progress - 1 < 0 ? 0 : _progress - 1);
            }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        ConvertStatusEnum _status;
        public ConvertStatusEnum ConvertStatus
        {
            get
            {
                return _status;
            }
            set
            {
                // Every view property derived from the status is announced here, so a new one must
                // be added to this list.
                if (_status != value)
                {
                    Logger.Debug(string.Format("ConvertStatus changed. {0}-->{1}", _status, value));
                    _status = value;
                    NotifyPropertyChanged("ConvertStatus");
                    NotifyPropertyChanged("ShowProgress");
                    NotifyPropertyChanged("ShowResult");
                    NotifyPropertyChanged("IsShowWaiting");
                    NotifyPropertyChanged("ConvertButtonEnabled");
                    NotifyPropertyChanged("ConvertButtonColor");
                    NotifyPropertyChanged("ConvertIconSource");
                }
                // Outside the change check, so each assignment of Finished raises ConvertFinished
                // again, even when the status was already Finished.
                if (_status == ConvertStatusEnum.Finished)
                {
                    if (ConvertFinished != null)
                    {
                        ConvertFinished(this, this.TaskID);
                    }
                }
            }
        }

        /// <summary>
        /// ConvertButtonEnabled, ConvertButtonColor, IsShowWaiting and ConvertIconSource all switch
        /// on the Waiting state alone.
        /// </summary>
        public bool ConvertButtonEnabled
        {
            get
            {
                if (this.ConvertStatus == ConvertStatusEnum.Waiting)
                    return false;
                return true;
            }
        }
        public System.Windows.Media.SolidColorBrush ConvertButtonColor
        {
            get
            {
                if (this.ConvertStatus == ConvertStatusEnum.Waiting)
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x88, 0x88, 0x88));
                return new System.Windows.Media.SolidColorBrush(Colors.White);
            }
        }

        public Visibility IsShowWaiting
        {
            get
            {
                if (_status == ConvertStatusEnum.Waiting)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public string ConvertIconSource
        {
            get
            {
                if (this.ConvertStatus == ConvertStatusEnum.Waiting)
                    return "/Images/icon_convert_disabled.png";
                return "/Images/icon_convert2x.png";
            }
        }
        public Visibility ShowResult
        {
            get
            {
                // The result area shows for Waiting as well as Finished.
                if (this._status == ConvertStatusEnum.Finished || this._status == ConvertStatusEnum.Waiting)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility ShowProgress
        {
            get
            {
                // Progress shows only while Waiting or Converting; any other value falls through
                // to Collapsed.
                switch (this.ConvertStatus)
                {
                    case ConvertStatusEnum.Ready:
                        return Visibility.Collapsed;
                    case ConvertStatusEnum.Waiting:
                    case ConvertStatusEnum.Converting:
                        return Visibility.Visible;
                    case ConvertStatusEnum.Finished:
                        return Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stays None until a run completes, when the worker sets Success or Failure.
        /// </summary>
        private ConvertResultEnum _convertsucceeded = ConvertResultEnum.None;

        public ConvertResultEnum ConvertSucceeded
        {
            get
            {
                return _convertsucceeded;
            }
            set
            {
                if (_convertsucceeded != value)
                {
                    _convertsucceeded = value;
                    NotifyPropertyChanged("ConvertSucceeded");
                }
            }
        }

        
        /// <summary>
        /// Writes only the ID, names, Source and Target. CompressFormatInfo, TargetBitrateKB and
        /// TargetPercent are not saved, and a null Source or Target just omits its child element.
        /// </summary>
        public XmlNode ToXmlNode(XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Task");
            node.SetAttribute("TaskID", TaskID);
            node.SetAttribute("TaskName", TaskName);
            node.SetAttribute("VideoName", VideoName);

            if (Source != null)
            {
                XmlElement videoSourceNode = Source.ToXmlElement(doc, "Source");
                node.AppendChild(videoSourceNode);
            }
            if (Target != null)
            {
                XmlElement videoFormtNode = Target.ToXmlElement(doc, "Target");
                node.AppendChild(videoFormtNode);
            }
            return node;
        }
        /// <summary>
        /// Rebuilds a task from ToXmlNode's output. Missing attributes come back as empty strings,
        /// and a missing Source or Target child leaves that property null.
        /// </summary>
        public static VideoCompressTask FromXml(XmlNode node)
        {
            VideoCompressTask convertTask = new VideoCompressTask();
            XmlElement element = (XmlElement)node;

            string taskid = element.GetAttribute("TaskID");
            convertTask.TaskID = taskid;

            string taskname = element.GetAttribute("TaskName");
            convertTask.TaskName = taskname;

            string videoname = element.GetAttribute("VideoName");
            convertTask.VideoName = videoname;

            //construct video source
            XmlNode videoSourceNode = element.SelectSingleNode("Source");
            if (videoSourceNode != null)
            {
                convertTask.Source = VideoFormat.FromXmlElement(videoSourceNode as XmlElement);
            }

            XmlNode videoFormatNode = element.SelectSingleNode("Target");
            //construct target format
            if (videoFormatNode != null)
            {
                convertTask.Target = VideoFormat.FromXmlElement(videoFormatNode as XmlElement);
            }

            // Restored tasks count as finished, so StartConvert refuses them. ConvertFinished
            // fires here while the new object has no subscribers yet.
            convertTask.ConvertStatus = ConvertStatusEnum.Finished;
            return convertTask;
        }
    }
}
