/*
 * Wraps one audio conversion job for a WPF list. It holds the source file's description and a
 * target format built from a profile, runs the converter on a background worker, and exposes
 * status, progress and button state through property-change notifications. SetSource must run
 * before SetTarget, because the target copies the source duration and may take its bitrate from
 * the source. StartConvert moves the task to Converting and calls Transcode, which builds the
 * ffmpeg argument string and starts the worker. StartConvert then blocks on ConvertFinishEvent
 * until the worker completes or CancelConvert signals it. Finished tasks can be written to XML and
 * rebuilt from it, keeping only name, id and target.
 */
using RaldaLor.Utils.Compress.TaskManager;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    public class AudioConvertTask : IConvertTask, INotifyPropertyChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared instance with preset source, target and Ready status, built through the same
        /// property setters as any other task.
        /// </summary>
        public static AudioConvertTask SampleConvertTask = new AudioConvertTask()
        {
            Target = AudioSource.SampleSource,
            Source = AudioSource.TargetSample,
            ConvertStatus = ConvertStatusEnum.Ready,
            TaskID = new Guid().ToString(),
            ConvertSucceeded = ConvertResultEnum.None
        };
        /// <summary>
        /// Raised with the TaskID each time ConvertStatus is assigned Finished, even if it was
        /// already Finished.
        /// </summary>
        public event EventHandler<string> ConvertFinished;
        public event EventHandler<ConvertStatus> TaskConvertStatusUpdate;
        /// <summary>
        /// Starts unsignalled; StartConvert resets it and waits on it, and either the worker's
        /// completion or CancelConvert sets it.
        /// </summary>
        public AutoResetEvent ConvertFinishEvent = new AutoResetEvent(false);
        public int AudioSettingIndex1 { get; set; }
        public int AudioSettingIndex2 { get; set; }

        public void SetSource(AudioFile audio)
        {
            this.Source = new AudioSource();
            Source.Attributes = audio.Attributes;
            Source.FilePath = audio.Path;
            Source.FileSize = audio.FileSize;
            // The extension is upper-cased and stripped of dots at both ends, so ".mp3" becomes
            // "MP3".
            Source.FormatName = audio.Extension.ToUpper().Trim('.');

        }

        public void SetTarget(AudioConvertProfile acp)
        {
            var ats = new AudioSource();

            var attributes = new AudioAttributes();
            attributes.AudioType = acp.TargetType;
            if(acp.BitrateKB<0)
            {
                // A negative profile bitrate means "follow the source": the source bitrate is
                // passed to the encoder lookup for its nearest bitrate, and the result is written
                // back into the profile object. This reads Source.Attributes, so SetSource must
                // have been called first.
                acp.BitrateKB = SupportedFormats.GetNearestBitrateByAudioEncoder(acp.EncoderName, (int)(Source.Attributes.BitRate));
            }
            attributes.BitRate = acp.BitrateKB;
            attributes.Channels = acp.Channels;
            attributes.SampleRate = acp.Samplerate;
            if(Source!=null)
            { 
                attributes.Duration = Source.Attributes.Duration;
            }
            string encoder = "";
            // An encoder name not in the table leaves the codec empty, and Transcode then leaves
            // out -acodec entirely.
            if(SupportedFormats.AudioEncoders.ContainsKey(acp.EncoderName))
            {
                encoder = SupportedFormats.AudioEncoders[acp.EncoderName].CodecID;
            }
            ats.AudioParameter = new AudioConvertParameter
            {
                bitratekb = acp.BitrateKB,
                channel = acp.Channels,
                samplerate = acp.Samplerate,
                encoder = encoder,
                additional = acp.AdditionalParamters
            };
            AudioSettingIndex1 = acp.Index1;
            AudioSettingIndex2 = acp.Index2;
            ats.Attributes = attributes;
            ats.FormatName = acp.FormatName?.ToUpper();
            // Estimated size in bytes, computed in double and then truncated: 60 s at 128 kbit
            // gives 60 * 128 * 1024 / 8 = 983040.
            ats.FileSize = (int)(attributes.Duration.TotalSeconds * attributes.BitRate * 1024/8);
            this.Target = ats;
        }

        private AudioSource _target;
        public AudioSource Target
        {
            get
            {
                return _target;
            }
            set
             {
                // Replacing Target raises PropertyChanged, but changing fields on the current
                // Target does not; Transcode relies on this by swapping in a clone.
                _target = value;
                NotifyPropertyChanged("Target");
            }
        }

        public AudioSource Source { get; set; }

        public string ConvertIconSource
        {
            get
            {
                // The disabled icon is used only while Waiting; every other status shows the
                // normal icon.
                return _status == ConvertStatusEnum.Waiting ? "/Images/icon_convert_disabled.png" : "/Images/icon_convert2x.png";
            }
        }

        public SolidColorBrush ConvertButtonColor
        {
            get
            {
                if (_status == ConvertStatusEnum.Waiting)
                {
                    return new SolidColorBrush(Color.FromRgb(136, 136, 136));
                }
                return new SolidColorBrush(Colors.White);
            }
        }

        private ConvertResultEnum _convertsucceeded = ConvertResultEnum.None;


        public string TaskName { get; set; }


        private ConvertStatusEnum _status;
        public ConvertStatusEnum ConvertStatus
        {
            get
            {
                return _status;
            }
            set
            {
                // The dependent display properties are all computed from _status, so each one is
                // re-announced here. Any new status-based property must be added to this list or
                // bindings will not refresh.
                if (_status != value)
                {
                    Logger.Debug(string.Format("ConvertStatus changed. {0}-->{1}", _status, value));
                    _status = value;
                    this.NotifyPropertyChanged("ConvertStatus");
                    this.NotifyPropertyChanged("ShowProgress");
                    this.NotifyPropertyChanged("ShowResult");
                    this.NotifyPropertyChanged("IsShowWaiting");
                    this.NotifyPropertyChanged("ConvertButtonEnabled");
                    this.NotifyPropertyChanged("ConvertButtonColor");
                    this.NotifyPropertyChanged("ConvertIconSource");
                }
                // This sits outside the change check, so assigning Finished again raises
                // ConvertFinished again.
                if (_status == ConvertStatusEnum.Finished)
                {
                    ConvertFinished?.Invoke(this, TaskID);
                }
            }
        }
        public Visibility IsShowWaiting
        {
            get
            {
                return _status == ConvertStatusEnum.Waiting ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility ShowResult
        {
            get
            {
                if (_status == ConvertStatusEnum.Finished ||
                    _status == ConvertStatusEnum.Waiting)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private string _taskID;
        public string TaskID
        {
            get
            {
                // Lazily assigns a fresh GUID when no id was set or an empty one was loaded, so
                // the getter never returns null or empty.
                if (string.IsNullOrEmpty(_taskID))
                {
                    _taskID = Guid.NewGuid().ToString();
                }
                return _taskID;
            }
            set
            {
                _taskID = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void CancelConvert()
        {
            // A Waiting task has no running process, so it only goes back to Ready.
            if (this.ConvertStatus == ConvertStatusEnum.Waiting)
            {
                this.ConvertStatus = ConvertStatusEnum.Ready;
                return;
            }
            if (this.ConvertStatus == ConvertStatusEnum.Converting)
            {
                // Set before the process is killed, so the worker takes the cancelled branch when
                // the converter task returns.
                IsCancelled = true;
                // The process is looked up by TaskID, the same id Transcode passes to the
                // converter.
                FFConverter.KillConvertProcess(TaskID);
                this.ConvertStatus = ConvertStatusEnum.Ready;
                // Signals the event so a caller blocked in StartConvert returns straight away
                // instead of waiting for the worker.
                ConvertFinishEvent.Set();
                // Setting 0 stores 1, which ProgressPercentage shows as "0%".
                Progress = 0;
                return;
            }
        }
        public bool StartConvert()
        {

            // Ready and Waiting tasks may start; a Finished task is never converted again through
            // this method.
            if (this.ConvertStatus == ConvertStatusEnum.Finished || this.ConvertStatus == ConvertStatusEnum.Converting)
            {
                return false;
            }
            else
            {
                this.ConvertStatus = ConvertStatusEnum.Converting;
                ConvertFinishEvent.Reset();
                this.Transcode();                
            }
            // Blocks the calling thread until the conversion ends or is cancelled; it returns true
            // in both cases, so the result must be read from ConvertSucceeded.
            ConvertFinishEvent.WaitOne();          
            return true;
        }

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public ConvertResultEnum ConvertSucceeded
        {
            get
            {
                return _convertsucceeded;
            }
            set
            {
                if (_convertsucceeded!=value)
                {
                    _convertsucceeded = value;
                    NotifyPropertyChanged("ConvertSucceeded");
                }
            }
        }
        /// <summary>
        /// Progress is stored offset by one, so the initial 1 means 0%.
        /// </summary>
        private int _progress=1;
        public int Progress
        {
            get
            {
                return this._progress;
            }
            set
            {
                if (_progress != value)
                {
                    // Stores value + 1 capped at 101, so setting 50 shows "50%" and setting 250
                    // shows "100%". The check compares the stored offset with the raw value, so
                    // setting the same number twice raises notifications both times.
                    _progress = value + 1;
                    if (_progress > 101)
                    {
                        _progress = 101;
                    }
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ProgressPercentage");
                }
            }
        }

        public string ProgressPercentage
        {
            get
            {
                // Removes the offset and floors at zero: a stored 51 gives "50%".
                return string.Format("{0}%", (_progress -1 < 0 ? 0 : _progress-1) );
            }
        }
        public Visibility ShowProgress
        {
            get
            {
                // The progress bar shows only while Waiting or Converting.
                switch (ConvertStatus)
                {
                    case ConvertStatusEnum.Ready:
                    case ConvertStatusEnum.Finished:                    
                        return Visibility.Collapsed;
                    case ConvertStatusEnum.Waiting:
                    case ConvertStatusEnum.Converting:
                        return Visibility.Visible;
                    default:
                        return Visibility.Collapsed;
                }
            }
        }

        public bool ConvertButtonEnabled
        {
            get 
            { 
                if(ConvertStatus == ConvertStatusEnum.Waiting)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsCancelled = false;
        public void Transcode()
        {
            var ffConverter = new FFConverter();
            var inputFile = this.Source.FilePath;

            // Target.FormatName must already be set, because it becomes the lowercase output
            // extension passed to the converter.
            string extName = this.Target.FormatName.ToLower();
            string parameters = "";
            // Zero or empty settings are left out so the converter's defaults apply. With 2
            // channels, 44100 Hz and 192 kbit the string is " -ac 2  -ar 44100  -b:a 192k ".
            // Additional parameters are appended as they are, right after the trailing space.
            if (this.Target.AudioParameter != null)
            {
                if (!string.IsNullOrEmpty(this.Target.AudioParameter.encoder))
                {
                    parameters += " -acodec " + this.Target.AudioParameter.encoder + " ";
                }
                if (this.Target.AudioParameter.channel != 0)
                {
                    parameters += string.Format(" -ac {0} ", this.Target.AudioParameter.channel);
                }
                if (this.Target.AudioParameter.samplerate != 0)
                {
                    parameters += string.Format(" -ar {0} ", this.Target.AudioParameter.samplerate);
                }
                if (this.Target.AudioParameter.bitratekb != 0)
                {
                    parameters += string.Format(" -b:a {0}k ", this.Target.AudioParameter.bitratekb);
                }
                if (!string.IsNullOrEmpty(this.Target.AudioParameter.additional))
                {
                    parameters += this.Target.AudioParameter.additional;
                }
            }
            Logger.Debug("Convert Parameters: " + parameters);
            // Status updates from the converter are passed on to this task's own
            // TaskConvertStatusUpdate subscribers.
            ffConverter.ConvertStatusUpdate += FFConverter_ConvertStatusUpdate;
            this.ConvertStatus = ConvertStatusEnum.Converting;

            string sourceFileName = System.IO.Path.GetFileNameWithoutExtension(this.Source.FilePath);
            Action<string, string, string> exec = (file, param, ext) =>
            {
                var ft = ffConverter.ConvertAudioFile(file, TaskID, sourceFileName, param, ext);
                // Runs on the worker thread, so blocking here does not block StartConvert's own
                // wait.
                ft.Wait();
                
                // IsCancelled is set by CancelConvert before it kills the process, which separates
                // a cancelled run from a finished one.
                if (!IsCancelled)
                {
                    Logger.Debug("Convert Task <" + TaskName + "> finished.");
                    var output = ft.Result;
                    // ConvertSucceeded is set before Finished is raised, so ConvertFinished
                    // handlers can read the result. The output path and size on Target are filled
                    // in only afterwards.
                    if(output.Success)
                        ConvertSucceeded = ConvertResultEnum.Success;
                    else
                        ConvertSucceeded = ConvertResultEnum.Failure;
                    Logger.Debug(string.Format("ConvertSucceeded: {0}", output.Success));
                    ConvertStatus = ConvertStatusEnum.Finished;
                    if (output.Success)
                    {
                        var outputFile = output.OutputFile;
                        
                        Logger.Debug(string.Format("OutputFile:{0}, size:{1}", output.OutputFile, output.FileLength));
                        // Target is cloned and reassigned so its setter raises PropertyChanged
                        // with the output path and size.
                        var targetCopy = (AudioSource)Target.Clone();
                        targetCopy.FilePath = outputFile;
                        targetCopy.FileSize = output.FileLength;
                        Target = targetCopy;
                    }
                    else
                    {
                        Logger.Debug("Failed to Convert.");
                        Target.FilePath = String.Empty;
                    }
                }
                else
                {
                    Logger.Debug("Convert Task <" + TaskName + "> Cancelled.");
                    // Clearing the flag here lets the next StartConvert run finish normally.
                    IsCancelled = false;
                    ConvertStatus = ConvertStatusEnum.Ready;
                    Progress = 0;
                }

            };

            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) => 
            {
                exec(inputFile, parameters, extName);
            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                // Skipped while the cancel flag is still set, because CancelConvert has already
                // signalled the event.
                if(!IsCancelled)
                    ConvertFinishEvent.Set();
            };
            bw.RunWorkerAsync();
        }

        private void FFConverter_ConvertStatusUpdate(object sender, ConvertStatus e)
        {
            // Passes the converter's update on with this task as the sender.
            TaskConvertStatusUpdate?.Invoke(this, e);
        }

        public void SaveAsFinishedTask(XmlDocument doc, XmlElement tasksRoot)
        {
            // Writes a Task element with name and id attributes and a child "target" element;
            // status, source and settings are not saved.
            XmlElement ele = doc.CreateElement("Task");
            ele.SetAttribute("name", this.TaskName);
            ele.SetAttribute("id", this.TaskID);
            XmlElement targetElement = this.Target.ToXmlElement(doc, "target");
            ele.AppendChild(targetElement);
            tasksRoot.AppendChild(ele);
        }

        /// <summary>
        /// Reverses SaveAsFinishedTask. A null element gives null, and a missing target child
        /// leaves Target null. A missing id attribute reads as an empty string, so the TaskID
        /// getter generates a new id.
        /// </summary>
        public static AudioConvertTask FinishedTaskFromXMLNode(XmlElement element)
        {
            if (element == null)
            {
                return null;
            }
            var act = new AudioConvertTask();
            act.TaskName = element.GetAttribute("name");
            act.TaskID = element.GetAttribute("id");
            var targetE = element.SelectSingleNode("target") as XmlElement;
            if (targetE != null)
            {
                act.Target = AudioSource.FromXmlElement(targetE);
            }
            return act;
        }
    }
}
