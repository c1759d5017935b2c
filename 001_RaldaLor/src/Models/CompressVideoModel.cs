/*
 * Holds the bindable state of one video queued for compression and derives its compression targets
 * from probed media information. ParseFile marks the item Loading and starts GetVideoInfo in the
 * background. GetVideoInfo asks the parent view model's FFmpeg engine for the video's details,
 * sets the status to Loaded or FileInvalid, and builds the source and target format descriptions.
 * CompressMode and GetVideoInfo apply the same per-level ratios: 70, 50 and 30 percent of the
 * source bit rate and of FileinfoSize. FileinfoSize and FileExtName are read during parsing, so
 * they need to be set before it.
 */
using RaldaLor.Properties;
using RaldaLor.Utils.Compress.FFmpeg;
using System;
using System.Threading.Tasks;

namespace RaldaLor.Models
{
    public class CompressVideoModel : Utils.BindableBase
    {
        /// <summary>
        /// Supplies the FFmpeg engine used by GetVideoInfo; it is set only by the constructor.
        /// </summary>
        RaldaLor.ViewModels.CompressVideoViewModel Parent;

        public CompressVideoModel(RaldaLor.ViewModels.CompressVideoViewModel vm)
        {
            this.Parent = vm;
        }

        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { SetProperty(ref fileName, value); }
        }

        private Utils.CompressionCustomLevel compressionLevel;

        public Utils.CompressionCustomLevel CompressionLevel
        {
            get { return compressionLevel; }
            set { SetProperty(ref compressionLevel, value); }
        }

        private string fileSize;

        public string FileSize
        {
            get { return fileSize; }
            set { SetProperty(ref fileSize, value); }
        }

        private string compressedFileSize;

        public string CompressedFileSize
        {
            get { return compressedFileSize; }
            set { SetProperty(ref compressedFileSize, value); }
        }

        /// <summary>
        /// Nullable but starts as false, so null is reached only by an explicit assignment.
        /// </summary>
        private bool? isFileSelected = false;

        public bool? IsFileSelected
        {
            get { return isFileSelected; }
            set { SetProperty(ref isFileSelected, value); }
        }

        private Utils.CompressionStatus compressedStatus;

        public Utils.CompressionStatus CompressedStatus
        {
            get { return compressedStatus; }
            set { SetProperty(ref compressedStatus, value); }
        }

        private string compressedDir;

        public string CompressedDir
        {
            get { return compressedDir; }
            set { SetProperty(ref compressedDir, value); }
        }

        private string sourcePath;

        public string SourcePath
        {
            get { return sourcePath; }
            set { SetProperty(ref sourcePath, value); }
        }

        private string compressedfilePath;

        public string CompressedFilePath
        {
            get { return compressedfilePath; }
            set { SetProperty(ref compressedfilePath, value); }
        }
    
        private string fileExtName;

        public string FileExtName
        {
            get { return fileExtName; }
            set { SetProperty(ref fileExtName, value); }
        }

        private int compressMode;

        public int CompressMode
        {
            get { return compressMode; }
            set
            {
                // The compressed size is not cleared here. Each mapped case replaces it with a new
                // estimate, and a value outside 0–2 leaves size, level and target bit rate as they
                // were.
                SetProperty(ref compressMode, value);
                switch (value)
                {
                    case 0:
                        SetProperty(ref compressionLevel, Utils.CompressionCustomLevel.Low, "CompressMode");
                        // BitRate is a double, so the division is not integer division, and the
                        // (int) cast truncates at the end. A BitRate of 2000 gives 1400 here, 1000
                        // for mode 1 and 600 for mode 2. Until GetVideoInfo stores a bit rate,
                        // BitRate is 0 and so is the target. Level and target are written to their
                        // fields with "CompressMode" as the name argument.
                        SetProperty(ref targetBitrateKB, (int)(this.BitRate/100*70), "CompressMode");
                        var tempSize = (long)(0.7 * FileinfoSize);
                        // The estimate is 70 percent of FileinfoSize truncated to a whole number,
                        // so 10,000,000 becomes 7,000,000. It is formatted by
                        // UtilManager.GetFileSizeString, and a null result is shown as an empty
                        // string.
                        CompressedFileSize = UtilManager.GetFileSizeString(tempSize)??"";
                        break;
                    case 1:
                        SetProperty(ref compressionLevel, Utils.CompressionCustomLevel.Medium, "CompressMode");
                        SetProperty(ref targetBitrateKB, (int)(this.BitRate / 100 * 50), "CompressMode");
                        var tempSize2 = (long)(0.5 * FileinfoSize);
                        CompressedFileSize = UtilManager.GetFileSizeString(tempSize2)??"";
                        break;
                    case 2:
                        SetProperty(ref compressionLevel, Utils.CompressionCustomLevel.High, "CompressMode");
                        SetProperty(ref targetBitrateKB, (int)(this.BitRate / 100 * 30), "CompressMode");
                        // (1 - 0.7) is computed in floating point and lands slightly above 0.3,
                        // yet 10,000,000 still gives 3,000,000 after the truncating cast.
                        var tempSize3 = (long)((1 - 0.7) * FileinfoSize);
                        CompressedFileSize = UtilManager.GetFileSizeString(tempSize3)??"";
                        break;
                }
            }
        }

        /// <summary>
        /// 视频压缩码率
        /// </summary>
        private double bitRate;

        public double BitRate
        {
            get { return bitRate; }
            set { SetProperty(ref bitRate, value); }
        }

        private CompressFormat compressFormat;

        public CompressFormat CompressFormat
        {
            get { return compressFormat; }
            set { SetProperty(ref compressFormat, value); }
        }

        private VideoFormat sourceFormat;

        public VideoFormat SourceFormat
        {
            get { return sourceFormat; }
            set { SetProperty(ref sourceFormat, value); }
        }

        private VideoFormat targetFormat;

        public VideoFormat TargetFormat
        {
            get { return targetFormat; }
            set { SetProperty(ref targetFormat, value); }
        }

        private int targetBitrateKB;

        public int TargetBitrateKB
        {
            get { return targetBitrateKB; }
            set { SetProperty(ref targetBitrateKB, value); }
        }

        private long fileinfoSize;

        public long FileinfoSize
        {
            get { return fileinfoSize; }
            set { SetProperty(ref fileinfoSize, value); }
        }

        private VideoFile videoFile;

        public VideoFile VideoFile
        {
            get { return videoFile; }
            set { SetProperty(ref videoFile, value); }
        }

        public void ParseFile()
        {
            // Sets Loading on the calling thread and returns at once; Task.Run runs the probe on
            // the thread pool.
            this.CompressedStatus = Utils.CompressionStatus.Loading;

            Task.Run(Utils.TaskExceptionHelper.ExceptionBoundary(async () =>
            {
                // GetVideoInfo is async void and is not awaited, so the wrapping task may complete
                // before the probe does. The method deals with its own failures in its try/catch.
                GetVideoInfo();
            }));
        }

        /// <summary>
        /// Get the Media Information
        /// </summary>
        /// <returns></returns>
        public async void GetVideoInfo()
        {
            // Reports results only through properties. On success the status becomes Loaded, and
            // VideoFile, BitRate, TargetBitrateKB, SourceFormat and TargetFormat are filled. Any
            // exception on the way, including one from the engine, marks the file invalid.
            try
            {
                // Because of ConfigureAwait(false), the rest of this method, including every
                // property change below, does not return to the caller's synchronization context
                // and may run on a pool thread.
                var videoFile = await Parent.FFMpegEngine.GetVideoInfo(this.SourcePath).ConfigureAwait(false);

                if (!videoFile.isValid)
                {
                    CompressedStatus = Utils.CompressionStatus.FileInvalid;
                }
                else
                {
                    // Loaded is announced before VideoFile, BitRate and the formats are stored, so
                    // an observer reacting to the status may still see the previous values.
                    CompressedStatus = Utils.CompressionStatus.Loaded;

                    this.VideoFile = videoFile;

                    // Stored so that a later CompressMode change can recompute the target bit rate
                    // from the probed value.
                    this.BitRate = videoFile.BitRate;

                    // 计算目标码率
                    long TargetFileSize = 0;
                    // Uses the same ratios as CompressMode, chosen by the current level. If the
                    // level matches none of the three, TargetBitrateKB keeps its old value and
                    // TargetFileSize stays 0.
                    if (this.CompressionLevel == Utils.CompressionCustomLevel.Low)
                    {
                        TargetBitrateKB = (int)(videoFile?.BitRate / 100 * 70);

                        TargetFileSize = (long)(0.7 * FileinfoSize);
                    }
                    else if (this.CompressionLevel == Utils.CompressionCustomLevel.Medium)
                    {
                        TargetBitrateKB = (int)(videoFile?.BitRate / 100 * 50);

                        TargetFileSize = (long)(0.5 * FileinfoSize);
                    }
                    else if (this.CompressionLevel == Utils.CompressionCustomLevel.High)
                    {
                        TargetBitrateKB = (int)(videoFile?.BitRate / 100 * 30);

                        TargetFileSize = (long)((1 - 0.7) * FileinfoSize);
                    }


                    // Strips a leading dot, so ".mp4" becomes "mp4". This throws if FileExtName is
                    // empty, and the catch below marks the file invalid.
                    var ext = FileExtName[0] != '.' ? FileExtName : FileExtName.Substring(1);

                    // A null FileExtName also throws above and ends in the same catch. For the
                    // source description, a frame whose width equals its height is classed as
                    // Landscape, and no FileSize is set.
                    this.SourceFormat = new Utils.Compress.FFmpeg.VideoFormat
                    {
                        FormatName = ext,
                        Duration = videoFile.Duration,
                        Framerate = videoFile.Framerate,
                        FilePath = this.SourcePath,
                        PreviewImagePath = string.Empty,
                        Resolution = new VideoResolution
                        {
                            Height = videoFile.Height,
                            Width = videoFile.Width,
                            Direction = videoFile.Width >= videoFile.Height ? ScreenDirection.Landscape : ScreenDirection.Vertical
                        },
                        VideoType = "",
                    };

                    // The target keeps the probed duration, frame rate and resolution and the
                    // source path, and adds the estimated TargetFileSize; Direction is left at its
                    // default.
                    this.TargetFormat = new Utils.Compress.FFmpeg.VideoFormat
                    {
                        FormatName = ext,
                        Duration = videoFile.Duration,
                        FilePath = this.SourcePath,
                        FileSize = TargetFileSize,
                        Framerate = videoFile.Framerate,
                        Resolution = new VideoResolution
                        {
                            Height = videoFile.Height,
                            Width = videoFile.Width,
                        },
                        PreviewImagePath = string.Empty,
                        VideoType = "",
                    };
                }
            }
            catch (Exception)
            {
                // Any failure, whether from the engine, the extension handling or building the
                // formats, is reported only as FileInvalid, and the exception itself is discarded.
                CompressedStatus = Utils.CompressionStatus.FileInvalid;
            }
        }
    }
}
