/*
 * Holds one video format-conversion job and runs the encode through FFConverter on a
 * BackgroundWorker. It picks the output extension and video encoder from Target's format name,
 * then builds an FFmpeg argument string covering scaling, rate control, frame rate and audio.
 * StartConvert blocks on ConvertFinishEvent until the worker's completion handler or CancelConvert
 * sets it. Results come back through ConvertSucceeded, ConvertStatus and Target, whose setters
 * raise PropertyChanged for bound WPF views. Before a run, EstimationSize predicts the output size
 * from an encoding bitrate, and ToXmlNode and FromXml save and restore tasks.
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
    public class VideoConvertTask : INotifyPropertyChanged, IConvertTask
    {
        /// <summary>
        /// Ties this task to its FFmpeg process: Transcode passes it to ConvertVideoFile and
        /// CancelConvert kills by it.
        /// </summary>
        public string TaskID { get; set; }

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

        public const string PreviewImagePrefix = "vct_";

        public VideoFormat Source
        {
            get;
            set;
        }

        private ConvertProfile SelectedConvertProfile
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
            // Only whole assignments raise these notices, and TargetResolutionStr and
            // EstimationSize both read Target, so the worker assigns a clone rather than editing
            // Target in place.
            set
            {
                _target = value;
                NotifyPropertyChanged("Target");
                NotifyPropertyChanged("TargetResolutionStr");
                NotifyPropertyChanged("EstimationSize");
            }
        }

        /// <summary>
        /// ConvertButtonEnabled, ConvertButtonColor and ConvertIconSource depend only on whether
        /// the task is Waiting.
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
        public string ConvertIconSource
        {
            get
            {
                if (this.ConvertStatus == ConvertStatusEnum.Waiting)
                    return "/Images/icon_convert_disabled.png";
                return "/Images/icon_convert2x.png";
            }
        }

        public int VideoSettingIndex1 { get; set; }
        public int VideoSettingIndex2 { get; set; }

        public event EventHandler<string> ConvertFinished;

        public string TargetResolutionStr
        {
            get
            {
                // A target width of 0 means keep the source size, so the source's resolution
                // string is shown.
                if (Target.Resolution.Width == 0)
                    return Source.ResolutionStr;
                return Target.ResolutionStr;
            }
        }

        /// <summary>
        /// Set by CancelConvert and read by the worker once the encoder stops; the worker's
        /// cancelled branch clears it again.
        /// </summary>
        public bool IsCancelled { get; set; }

        public Visibility ShowProgress
        {
            get
            {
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
        /// Kept one above the reported progress and capped at 101; ProgressPercentage subtracts the
        /// 1, so Progress = 30 stores 31 and displays "30%".
        /// </summary>
        private int _progress = 1;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private ConvertResultEnum _convertsucceeded = ConvertResultEnum.None;

        /// <summary>
        /// Auto-reset: one Set releases a single WaitOne in StartConvert and clears itself.
        /// </summary>
        public AutoResetEvent ConvertFinishEvent = new AutoResetEvent(false);

        public VideoConvertTask()
        {
            // Each new task gets its own GUID; FromXml later replaces it with the saved value.
            this.TaskID = Guid.NewGuid().ToString();
            IsCancelled = false;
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


        public string EstimationSize
        {
            get
            {
                // After a successful run Target.FileSize holds the real output length, so the
                // actual size is shown instead of an estimate.
                if (Target.FileSize != 0)
                    return Target.FileSizeInMB;

                // Before a run the size is estimated for the target dimensions, where 0 in either
                // dimension means take the source's value.
                int width = Source.Resolution.Width;
                if (Target.Resolution.Width != 0)
                    width = Target.Resolution.Width;

                int height = Source.Resolution.Height;
                if (Target.Resolution.Height != 0)
                    height = Target.Resolution.Height;

                double bitrateKB = VideoEncoding.CalculateBitrateKB(Target.VideoType, Source.Framerate, width, height);
                // Kilobits per second times seconds, divided by 8 bits per byte and 1024 KB per
                // MB. Example: 60 s at 2048 kbps gives 60*2048/8192 = 15, shown as "15 MB";
                // results below 10 MB keep one decimal, so 3.26 shows as "3.3 MB".
                double sizeInMB = Source.Duration.TotalSeconds * bitrateKB / 8192;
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

        public Visibility IsShowWaiting
        {
            get
            {
                if (_status == ConvertStatusEnum.Waiting)
                    return Visibility.Visible;
                return Visibility.Collapsed;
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

        public void ClearOutputVideo()
        {
        }

        ConvertStatusEnum _status;
        public ConvertStatusEnum ConvertStatus
        {
            get
            {
                return _status;
            }
            set
            {
                // Announces every view property derived from the status, so a new one must be
                // added to this list.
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
                // again; FromXml's assignment fires it before any handler can be attached.
                if (_status == ConvertStatusEnum.Finished)
                {
                    if (ConvertFinished != null)
                    {
                        ConvertFinished(this, this.TaskID);
                    }
                }
            }
        }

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
                // Negative stored values display as 0%.
                return string.Format("{0}%", _progress - 1 < 0 ? 0 : _progress - 1);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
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
            // The extension and default codec both come from Target.FormatName via
            // SupportedFormats, and an explicit Parameter.encoder takes precedence over the
            // default codec.
            string extName = SupportedFormats.GetExtensionByFormatName(Target.FormatName);
            string encoder = null;
            if (!string.IsNullOrEmpty(Target.Parameter.encoder))
            {
                encoder = Target.Parameter.encoder;
            }
            else
            {
                encoder = SupportedFormats.GetDefaultCodecByFormatName(Target.FormatName);
            }
            Logger.Debug("ext: " + extName + ", encoder:" + encoder);
            string parameters = "";
            // When neither source yields an encoder, no -vcodec option is added.
            if (!string.IsNullOrEmpty(encoder))
            {
                parameters += " -vcodec " + encoder + " ";
            }
            // A target width of 0 keeps the source resolution, so no scale or pad filter is added.
            if (Target.Resolution.Width != 0)
            {
                double sourceRatio = Source.Resolution.Ratio;
                double targetRatio = Target.Resolution.Ratio;
                int newWidth;
                int newHeight;
                int newX = 0;
                int newY = 0;
                Logger.Debug(string.Format("SourceRatio:{0} TargetRatio:{1}", sourceRatio, targetRatio));
                // Fits the source inside the target box without changing its shape and pads the
                // rest with black. Example, for a 1280x720 source and 640x480 target taking this
                // branch: newWidth 640, newHeight 720*640/1280 = 360, newY (480-360)/2 = 60,
                // giving "scale=640:360,pad=640:480:0:60:black".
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
                    // Here the height is fixed instead. For a 1080x1920 source into 1920x1080:
                    // newHeight 1080, newWidth 1080*1080/1920 = 607, newX (1920-607)/2 = 656 with
                    // integer division.
                    newHeight = Target.Resolution.Height;
                    newWidth = Source.Resolution.Width * newHeight / Source.Resolution.Height;

                    newY = 0;
                    newX = (Target.Resolution.Width - newWidth) / 2;
                    Logger.Debug(string.Format("newWidth:{0}, newHeight:{1}, newX:{2}, newY:{3}", newWidth, newHeight, newX, newY));
                }
                string vf = string.Format("\"scale={0}:{1},pad={2}:{3}:{4}:{5}:black\"", newWidth, newHeight, Target.Resolution.Width, Target.Resolution.Height, newX, newY);
                parameters += " -vf " + vf;
                // A nonzero Parameter.bitrate selects -b:v using Parameter.bitrateKB in kilobits,
                // and zero falls back to -crf. In both cases rate control is prepended ahead of
                // -vcodec and -vf.
                if (Target.Parameter.bitrate != 0)
                {
                    Logger.Debug(string.Format("Target.Parameter.bitrate:{0} bps", Target.Parameter.bitrate));
                    parameters = string.Format(" -b:v {0}k ", Target.Parameter.bitrateKB) + parameters;
                }
                else
                {
                    // The returned bitrate is not used here; only VideoEncoding.CRF reaches the
                    // command line.
                    VideoEncoding.CalculateBitrateKB(Target.VideoType, Target.Framerate, newWidth, newHeight);
                    parameters = string.Format(" -crf {0}", VideoEncoding.CRF) + parameters;
                }
            }
            else
            {
                if (Target.Parameter.bitrate != 0)
                {
                    Logger.Debug(string.Format("Target.Parameter.bitrate:{0}kbps", Target.Parameter.bitrate));
                    parameters = string.Format(" -b:v {0}k ", Target.Parameter.bitrateKB) + parameters;
                }
                else
                {
                    VideoEncoding.CalculateBitrateKB(Target.VideoType, Target.Framerate, Source.Resolution.Width, Source.Resolution.Height);
                    parameters = string.Format(" -crf {0} ", VideoEncoding.CRF) + parameters;
                }
            }
            // A frame rate of 0 or near 0 adds no -r option.
            if (Target.Parameter.framerate > 0.001)
            {
                parameters += string.Format(" -r {0} ", Target.Parameter.framerate);
            }

            // A null AudioParameter adds no audio options at all. A disabled one strips audio with
            // -an, and its other audio fields are then ignored.
            if (Target.AudioParameter != null)
            {
                if (!Target.AudioParameter.enabled)
                {
                    parameters += " -an ";
                }
                else
                {
                    if (!string.IsNullOrEmpty(Target.AudioParameter.encoder))
                    {
                        parameters += " -acodec " + Target.AudioParameter.encoder + " ";
                    }

                    // Channel, sample rate and audio bitrate are each written only when nonzero.
                    // Example: channel 2, samplerate 44100 and bitratekb 128 append " -ac 2 ", "
                    // -ar 44100 " and " -b:a 128k ".
                    if (Target.AudioParameter.channel != 0)
                    {
                        parameters += string.Format(" -ac {0} ", Target.AudioParameter.channel);
                    }

                    if (Target.AudioParameter.samplerate != 0)
                    {
                        parameters += string.Format(" -ar {0} ", Target.AudioParameter.samplerate);
                    }

                    if (Target.AudioParameter.bitratekb != 0)
                    {
                        parameters += string.Format(" -b:a {0}k ", Target.AudioParameter.bitratekb);
                    }
                }
            }

            Logger.Debug("Convert Parameters: " + parameters);
            
            _fFConverter.ConvertStatusUpdate += _fFConverter_ConvertStatusUpdate;
            // Also set here, so a direct call to Transcode shows progress without going through
            // StartConvert.
            ConvertStatus = ConvertStatusEnum.Converting;

            string sourceFileName = Path.GetFileNameWithoutExtension(Source.FilePath);

            // Runs on the worker thread and waits synchronously for the encoder. IsCancelled is
            // checked only afterwards, because CancelConvert sets the flag and kills the process
            // while this wait is in progress.
            Action<string, string, string> exec = (file, param, ext) =>
            {
                // Passes TaskID, which CancelConvert uses to find the process, and the source's
                // base name without extension.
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
                        // path and byte length, which EstimationSize then reports directly.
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
                // Normally releases StartConvert. After a cancel, exec has already cleared
                // IsCancelled, so the event is set again with no waiter, and the Reset in
                // StartConvert discards that signal.
                if (!IsCancelled)
                {
                    this.ConvertFinishEvent.Set();
                }
            };
            bgWorker.RunWorkerAsync();
        }

        public event EventHandler<ConvertStatus> TaskConvertStatusUpdate;
        /// <summary>
        /// Relays the converter's status reports with this task as sender.
        /// </summary>
        private void _fFConverter_ConvertStatusUpdate(object sender, ConvertStatus e)
        {
            if (TaskConvertStatusUpdate != null)
                TaskConvertStatusUpdate(this, e);
        }

        public bool StartConvert()
        {
            // Refuses a task that is already converting or already finished, which includes every
            // task restored by FromXml.
            if (ConvertStatus == ConvertStatusEnum.Finished || ConvertStatus == ConvertStatusEnum.Converting)
                return false;

            ConvertStatus = ConvertStatusEnum.Converting;

            // Clears any signal left from an earlier run so WaitOne waits for this run only.
            ConvertFinishEvent.Reset();
            Transcode();
            // Blocks the calling thread until the worker's completion handler or CancelConvert
            // sets the event; true is returned for success, failure and cancel alike.
            ConvertFinishEvent.WaitOne();

            return true;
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
                // The flag is set before the kill so the worker, released from its wait, takes the
                // cancelled branch instead of recording a result.
                IsCancelled = true;
                FFConverter.KillConvertProcess(TaskID);
                this.ConvertStatus = ConvertStatusEnum.Ready;
                // Releases StartConvert at once rather than after the worker finishes.
                this.ConvertFinishEvent.Set();
                Progress = 0;
            }
        }

        /// <summary>
        /// Writes only the ID, names, Source and Target. SelectedConvertProfile and the
        /// VideoSettingIndex values are not saved, and a null Source or Target just omits its child
        /// element.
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
        public static VideoConvertTask FromXml(XmlNode node)
        {
            // The constructor's fresh GUID is overwritten below by the saved TaskID, which is an
            // empty string if the attribute is missing.
            VideoConvertTask convertTask = new VideoConvertTask();
            XmlElement element = (XmlElement)node;

            string taskid = element.GetAttribute("TaskID");
            convertTask.TaskID = taskid;

            string taskname = element.GetAttribute("TaskName");
            convertTask.TaskName = taskname;

            string videoname = element.GetAttribute("VideoName");
            convertTask.VideoName = videoname;

            //construct video source
            XmlNode videoSourceNode = element.SelectSingleNode("Source");
            // A missing Source or Target child leaves that property null.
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

            // Restored tasks count as finished, so StartConvert refuses them and the result area
            // is shown.
            convertTask.ConvertStatus = ConvertStatusEnum.Finished;
            return convertTask;
        }
    }
}
