/*
 * Wraps a bundled ffmpeg.exe to probe media files, grab preview frames and transcode video and
 * audio, and turns ffmpeg's text output into VideoFile, ConvertStatus and OutputPackage values.
 * The probe, preview and convert methods build an ffmpeg command line, or delegate to an overload
 * that does, and hand it to RunProcess. RunProcess starts the process, reads its stderr line by
 * line, and can pass each line to ShowConvertStatus so that progress events reach subscribers.
 * Running processes are tracked in static dictionaries keyed by task id, which lets
 * KillConvertProcess stop one and lets RunProcess report KilledTag instead of output. Output
 * folders are static and shared by all instances, and the constructor fills in the default video
 * folder when none is set and ffmpeg.exe is found. AudioEncoder and VCEncoder are built from XML
 * elements that describe encoder capabilities.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;


namespace RaldaLor.Utils.Compress.FFmpeg
{
    /// <summary>
    /// Instances hold only the ffmpeg path and the two events. Task tracking and folder paths are
    /// static, so every instance sees the same running processes and save folders.
    /// </summary>
    public class FFConverter
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps a task id to its running ffmpeg process. RunProcess adds the entry right after
        /// starting the process and removes it once the process has exited, so an id is present
        /// only while its run is active. Only calls that pass a non-empty task id are registered.
        /// </summary>
        public static Dictionary<string, System.Diagnostics.Process> ConvertingWorkerDict = new Dictionary<string, Process>();
        /// <summary>
        /// Holds processes stopped through KillConvertProcess until RunProcess sees the kill and
        /// removes the entry. A match here is what turns a finished run into KilledTag.
        /// </summary>
        public static Dictionary<string, System.Diagnostics.Process> WorkersKilled = new Dictionary<string, Process>();
        /// <summary>
        /// Returned by RunProcess in place of ffmpeg output when the registered process was killed.
        /// The convert methods compare against it to set IsKilled.
        /// </summary>
        public const string KilledTag = "Killed";
        /// <summary>
        /// Created on demand by the ConfigurationPath getter. GetVideoPreviewImage writes its PNG
        /// files here.
        /// </summary>
        private static string _configurationPath = DirUtils.GetConverterAppDataPath();
        /// <summary>
        /// Default for SaveFolderPath, applied by Initialize when no save folder has been set yet.
        /// </summary>
        private static string _DefaultFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "VideoConverter");
        /// <summary>
        /// Default for AudioSaveFolderPath, applied by its getter whenever the backing field is
        /// null or empty.
        /// </summary>
        private static string _DefaultAudioFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "VideoConverter");
        /// <summary>
        /// Fixed frame size passed to ffmpeg's -s for ConvertToMP4 previews, whatever the source
        /// shape. A 1920x1080 source therefore gives a 640x480 image.
        /// </summary>
        private const int PreviewImageWidth = 640;
        private const int PreviewImageHeight = 480;
        /// <summary>
        /// Absolute path to ffmpeg.exe, set by Initialize and replaceable through ffExe. RunProcess
        /// reads it on every call.
        /// </summary>
        private string _ffExe;
        /// <summary>
        /// Backing fields for the static folder properties. Because they are static, a path set
        /// through one instance applies to all of them.
        /// </summary>
        private static string _SaveVideoFolderPath;
        private static string _SaveAduioFolderPath;
        /// <summary>
        /// Raised from ShowConvertStatus, which runs inside the task that reads ffmpeg's stderr, so
        /// handlers run on that task's thread rather than the caller's.
        /// </summary>
        public event EventHandler<ConvertStatus> ConvertStatusUpdate;
        /// <summary>
        /// Raised by ConvertToMP4 after it probes a file whose info had not been gathered yet. The
        /// sender argument is null.
        /// </summary>
        public event EventHandler<VideoFile> VideoFileInfoUpdate;

        /// <summary>
        /// Reserves an output name by creating an empty file at the first free path: base.ext, then
        /// base_1.ext, base_2.ext and so on. For example, if clip.mp4 and clip_1.mp4 exist,
        /// clip_2.mp4 is created and returned. Callers delete this placeholder before ffmpeg runs,
        /// so the name stays free from then until ffmpeg creates the file.
        /// </summary>
        public string GetUniqueFileName(string folder, string fileBaseName, string ext, bool create)
        {
            string path = System.IO.Path.Combine(folder, fileBaseName + "." + ext);
            if (!System.IO.File.Exists(path))
            {
                // CreateText opens a writer, and Close releases the handle at once so callers can
                // delete the placeholder straight away.
                System.IO.File.CreateText(path).Close();
                return path;
            }
            else
            {
                int i = 1;
                while (true)
                {
                    path = System.IO.Path.Combine(folder, string.Format("{0}_{1}.{2}", fileBaseName, i, ext));
                    if (!System.IO.File.Exists(path))
                    {
                        System.IO.File.CreateText(path).Close();
                        return path;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Stops the ffmpeg process registered under taskID; an unknown id does nothing. The
        /// process goes into WorkersKilled before Kill, so the entry is already there when the
        /// process's stderr closes and RunProcess checks for it, and that run then returns
        /// KilledTag.
        /// </summary>
        public static void KillConvertProcess(string taskID)
        {
            if (ConvertingWorkerDict.ContainsKey(taskID))
            {
                WorkersKilled[taskID] = ConvertingWorkerDict[taskID];
                ConvertingWorkerDict[taskID].Kill();
            }
        }

        public string ffExe
        {
            get
            {
                return _ffExe;
            }
            set
            {
                _ffExe = value;
            }
        }

        /// <summary>
        /// Folder for ConvertVideoFile output, ConvertToMP4 files and the temporary copies made by
        /// GetVideoInfo(MemoryStream). It is the static SaveFolderPath, so all instances share it.
        /// </summary>
        public string WorkingPath
        {
            get
            {
                return FFConverter.SaveFolderPath;
            }
        }


        public static string ConfigurationPath
        {
            get
            {
                // Creates the folder on demand. A failure is only logged, and the path is still
                // returned, so a caller may get a folder that does not exist.
                if (!System.IO.Directory.Exists(_configurationPath))
                {
                    try
                    {
                        Logger.Debug("<ConfigurationPath:" + _configurationPath + "> not exists, create it");
                        System.IO.Directory.CreateDirectory(_configurationPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception: " + ex.Message);
                    }
                }
                return _configurationPath;
            }

            set
            {
                Logger.Debug("Set ConfigurationPath: " + value);
                // The new path is stored before creation is tried, so the value changes even when
                // the directory cannot be created.
                _configurationPath = value;
                if (!Directory.Exists(_configurationPath))
                {
                    try
                    {
                        Logger.Debug("<" + _configurationPath + "> not exists, create");
                        System.IO.Directory.CreateDirectory(_configurationPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The getter applies no default. Initialize fills this in during construction, and until
        /// then it may be null.
        /// </summary>
        public static string SaveFolderPath
        {
            get
            {
                return _SaveVideoFolderPath;
            }
            set
            {
                _SaveVideoFolderPath = value;
                if (!System.IO.Directory.Exists(_SaveVideoFolderPath))
                {
                    try
                    {
                        Logger.Debug("SaveFolderPath <" + _SaveVideoFolderPath + "> not exists, create it...");
                        System.IO.Directory.CreateDirectory(_SaveVideoFolderPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception: " + ex.Message);
                    }
                }

            }
        }


        /// <summary>
        /// Unlike SaveFolderPath, this getter itself falls back to the default music subfolder when
        /// the field is null or empty. It then creates the folder if it is missing and only logs a
        /// failure.
        /// </summary>
        public static string AudioSaveFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(_SaveAduioFolderPath))
                {
                    _SaveAduioFolderPath = _DefaultAudioFolderPath;
                }
                if (!System.IO.Directory.Exists(_SaveAduioFolderPath))
                {
                    try
                    {
                        Logger.Debug("<ConfigurationPath:" + _SaveAduioFolderPath + "> not exists, create it");
                        System.IO.Directory.CreateDirectory(_SaveAduioFolderPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception: " + ex.Message);
                    }
                }
                return _SaveAduioFolderPath;
            }

            set
            {
                _SaveAduioFolderPath = value;
                if (!System.IO.Directory.Exists(_SaveAduioFolderPath))
                {
                    try
                    {
                        Logger.Debug("AudioSaveFolderPath <" + _SaveAduioFolderPath + "> not exists, create it...");
                        System.IO.Directory.CreateDirectory(_SaveAduioFolderPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception: " + ex.Message);
                    }
                }
            }
        }

        public FFConverter()
        {

            // The constructor does not report whether Initialize succeeded; a missing ffmpeg.exe
            // is only logged.
            Initialize();

        }


        /// <summary>
        /// Points _ffExe at ffmpegbin\ffmpeg.exe under the application base directory and returns
        /// false if that file is absent. The default save folder is applied only after this check
        /// passes, so a missing executable leaves SaveFolderPath unset unless a caller sets it.
        /// </summary>
        private bool Initialize()
        {
            _ffExe = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpegbin\\ffmpeg.exe");
            if (!System.IO.File.Exists(_ffExe))
            {
                Logger.Error("file not exists! ffpeg exe path: <" + _ffExe + ">");
                return false;
            }
            Logger.Info("ffpeg exe path: <" + _ffExe + ">");
            // Only an unset folder is replaced, so a path chosen earlier survives later
            // constructions.
            if (string.IsNullOrEmpty(FFConverter.SaveFolderPath))
            {
                FFConverter.SaveFolderPath = _DefaultFolderPath;
                Logger.Info("SaveFolderPath: <" + FFConverter.SaveFolderPath + ">");
            }
            return true;
        }


        /// <summary>
        /// Reads the whole file into memory and builds the image from a MemoryStream, so the file
        /// handle is released when the using block ends. The PNG can then be deleted or overwritten
        /// while the image is still in use. The MemoryStream stays referenced by the image, which
        /// System.Drawing needs for as long as the image lives.
        /// </summary>
        public static System.Drawing.Image LoadImageFromFile(string fileName)
        {
            System.Drawing.Image img = null;

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
                img = System.Drawing.Image.FromStream(new MemoryStream(bytes));
                bytes = null;
            }
            GC.Collect();
            return img;

        }

        /// <summary>
        /// Reads the file the same way as LoadImageFromFile and returns a MemoryStream over its
        /// bytes, positioned at the start. The caller owns the returned stream.
        /// </summary>
        public static MemoryStream LoadMemoryStreamFromFile(string fileName)
        {
            MemoryStream ms = null;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
                ms = new MemoryStream(bytes);
            }
            GC.Collect();
            return ms;

        }


        /// <summary>
        /// Runs ffmpeg with the given arguments and returns everything it wrote to stderr. It
        /// returns KilledTag instead if the registered process was killed, and an empty string if
        /// starting or reading threw. The body contains no await, so it runs to completion on the
        /// caller's thread and the returned task is already finished. When realtimeParseLine is
        /// given, it receives each stderr line as it arrives, on the reader task's thread.
        /// </summary>
        private async Task<string> RunProcess(string Parameters, string taskID, bool needScreenOutput = true, ScreenOutputCallback realtimeParseLine = null)
        {
            string ffExe = _ffExe;
            ProcessStartInfo startInfo = new ProcessStartInfo(ffExe, Parameters);
            Logger.Debug("[command line] \"" + ffExe + "\" " + Parameters);
            // Stream redirection needs UseShellExecute set to false. Only stderr is captured,
            // because that is where ffmpeg writes stream info and progress.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = needScreenOutput;


            string rawAllOutput = null;
            StreamReader srOutput = null;

            try
            {
                Task stderrReader = null;
                Process process = System.Diagnostics.Process.Start(startInfo);
                // A duplicate taskID makes Add throw, and the catch below then logs the error and
                // returns an empty string.
                if (!string.IsNullOrEmpty(taskID))
                {
                    ConvertingWorkerDict.Add(taskID, process);
                }

                var sbOutputInfo = new StringBuilder();
                srOutput = process.StandardError;

                // Reading stderr to its end before WaitForExit keeps the pipe drained. Without
                // this, ffmpeg would block once the pipe buffer filled, and WaitForExit would
                // never return.
                stderrReader = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        string line = srOutput.ReadLine();
                        // ReadLine returns null once ffmpeg closes stderr, which happens when it
                        // exits or is killed.
                        if (line == null)
                        {
                            break;
                        }
                        Logger.Debug("[output] " + line);
                        if (realtimeParseLine != null)
                        {
                            realtimeParseLine(line);
                        }
                        sbOutputInfo.AppendLine(line);
                    }
                });

                
                if (stderrReader != null)
                {
                    stderrReader.Wait();
                }

                // This is read only after the reader task has finished, so nothing is still
                // appending to the StringBuilder.
                rawAllOutput = sbOutputInfo.ToString();
                process.WaitForExit();

                // The id is deregistered first, so KillConvertProcess no longer finds it. The kill
                // check looks for this process object among WorkersKilled's values and then
                // removes the entry by id. In that case the collected output is discarded and
                // process.Close is skipped.
                if (!string.IsNullOrEmpty(taskID))
                {
                    FFConverter.ConvertingWorkerDict.Remove(taskID);
                    if (FFConverter.WorkersKilled.ContainsValue(process))
                    {
                        FFConverter.WorkersKilled.Remove(taskID);
                        return KilledTag;
                    }
                }
                process.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                rawAllOutput = string.Empty;
            }
            finally
            {
                // The finally block runs on every path, including the KilledTag return, so the
                // stderr reader is closed whether or not the run succeeded.
                if (srOutput != null)
                {
                    srOutput.Close();
                    srOutput.Dispose();
                }
            }
            return rawAllOutput;
        }




        public async Task<VideoFile> GetVideoInfo(System.IO.MemoryStream inputFile, string Filename)
        {
            // ffmpeg needs a file path, so the in-memory bytes are written to a GUID-named temp
            // file in WorkingPath. The file keeps the extension from Filename and is probed, then
            // deleted.
            string tempPath = System.IO.Path.Combine(WorkingPath, Guid.NewGuid().ToString() + Path.GetExtension(Filename));
            var fileStream = System.IO.File.Create(tempPath);
            inputFile.WriteTo(fileStream);
            fileStream.Flush();
            fileStream.Close();
            GC.Collect();

            VideoFile vf;
            try
            {

                vf = new VideoFile(tempPath);
            }
            catch (Exception ex)
            {

                throw ex;
            }
            await GetVideoInfo(vf);
            try
            {
                // Deletion errors are swallowed, so a temp file that cannot be deleted is left in
                // WorkingPath without notice.
                System.IO.File.Delete(tempPath);
            }
            catch (Exception)
            {

            }
            return vf;
        }

        /// <summary>
        /// Get video info
        /// </summary>
        /// <param name="inputPath">Path of file want to convert</param>
        /// <returns></returns>
        public async Task<VideoFile> GetVideoInfo(string inputPath)
        {
            // Exceptions from the VideoFile constructor reach the caller. If ffmpeg itself fails,
            // RunProcess returns an empty string, nothing matches, and the object comes back with
            // isValid false.
            VideoFile vf;
            try
            {

                vf = new VideoFile(inputPath);
            }
            catch (Exception ex)
            {

                throw ex;
            }
            await GetVideoInfo(vf);
            return vf;
        }

        /// <summary>
        /// Get the raw ffmpeg info output of a media file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task<string> GetMediaInfo(string path)
        {
            // A missing file returns null without running ffmpeg; otherwise the raw output is
            // returned unparsed.
            if (!System.IO.File.Exists(path) )
            {
                return null;
            }
            Logger.Debug("GetMediaInfo(): " + path);
            // Given -i and no output file, ffmpeg prints the stream info and exits with an error,
            // and that printed info is the output used here. -hide_banner drops the build banner
            // from the text.
            string command = " -i \"" + path + "\" -hide_banner";
            string output = await RunProcess(command, null);
            Logger.Debug("output: " + output);

            return output;
        }


        /// <summary>
        /// Pass in a VideoFile
        /// </summary>
        /// <param name="input">the VideoFile to fill with info</param>
        public async Task GetVideoInfo(VideoFile input, LoadingProgressCallback loadingProgress = null)
        {
            // isValid starts false and becomes true as soon as any of duration, bitrate, audio,
            // video or size is found; framerate alone does not count. infoGathered is set only if
            // parsing reaches the end without an exception.
            input.isValid = false;
            Logger.Debug("GetVideoInfo(): " + input.Path);
            string command = "-i \"" + input.Path + "\" -hide_banner";
            Stopwatch sw = Stopwatch.StartNew();
            string output = await RunProcess(command, null);
            sw.Stop();
            Logger.Debug(string.Format("Elapsed:{0} Output:\n {1}", sw.Elapsed, output));

            try
            {
                input.RawInfo = output;
                // For example, 'Duration: 00:06:55.88, start: ...' captures 00:06:55.88, which
                // splits on ':' and '.' into 00, 06, 55 and 88. Those four parts give 0 h, 6 min
                // and 55 s, and the hundredths are dropped. A value with another part count, such
                // as an empty capture from 'Duration: N/A', leaves Duration unchanged, but isValid
                // is still set.
                var regDuration = new Regex("[D|d]uration:.((\\d|:|\\.)*)");
                var dur = regDuration.Match(input.RawInfo);
                if (dur.Success)
                {
                    //Duration: 00:06:55.88, start: 0.000000, bitrate: 771 kb / s
                    string[] splitTimeString = dur.Groups[1].Value.Split(new char[] { ':', '.' });
                    if (splitTimeString.Length == 4)
                    {
                        int h, m, s;
                        h = Convert.ToInt16(splitTimeString[0]);
                        m = Convert.ToInt16(splitTimeString[1]);
                        s = Convert.ToInt16(splitTimeString[2]);
                        input.Duration = new TimeSpan(0, h, m, s, 0);
                        Logger.Debug(string.Format("Duration: {0}", input.Duration));

                    }
                    input.isValid = true;
                }

                // Takes the first 'bitrate:' in the output, normally the one on the Duration line,
                // and keeps only its digits: 'bitrate: 771 kb/s' gives 771. 'bitrate: N/A'
                // captures nothing, so TryParse fails and BitRate becomes 0.
                var regBitrate = new Regex("[B|b]itrate:.((\\d|:)*)");
                var bit = regBitrate.Match(input.RawInfo);
                double bitrate = 0;
                if (bit.Success)
                {
                    //11907 kb/s
                    double.TryParse(bit.Groups[1].Value, out bitrate);
                    Logger.Debug(string.Format("bitrate: {0}", bitrate));
                    input.isValid = true;
                }
                input.BitRate = bitrate;


                // Keeps the text from the first 'Audio:' to the end of that line, so only the
                // first audio stream is described, because '.' does not cross a newline.
                var regAudioFormat = new Regex("[A|a]udio:.*");
                var aformat = regAudioFormat.Match(input.RawInfo);
                if (aformat.Success)
                {
                    //(600Hz), 8 channels, fltp, 163 kb/s
                    input.AudioFormat = aformat.Value;
                    input.isValid = true;
                }
                // Same approach for the first video stream's description line.
                var regVideoFormat = new Regex("[V|v]ideo:.*");
                var vformat = regVideoFormat.Match(input.RawInfo);
                if (vformat.Success)
                {
                    input.VideoFormat = vformat.Value;
                    Logger.Debug("VideoFormat: " + input.VideoFormat);
                    input.isValid = true;
                }



                Logger.Debug("To get framerate");
                // Matches a number followed by ' fps', such as ' 29.97 fps'. It is parsed with the
                // invariant culture so the '.' is read as a decimal point regardless of the
                // machine's locale.
                string regString = "\\s([\\d\\.]+)\\sfps";
                var regFramerate = new Regex(regString);
                Logger.Debug("RegString:" + regString);
                Logger.Debug("RawInput:" + input.RawInfo);

                try
                {
                    var fps = regFramerate.Match(input.RawInfo);

                    if (fps.Success)
                    {
                        input.Framerate = double.Parse(fps.Groups[1].Value, CultureInfo.InvariantCulture.NumberFormat);
                        Logger.Debug(string.Format("Framerate: {0}", input.Framerate));
                    }
                    else
                    {
                        Logger.Debug("Cannot get framerate");
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug("Failed to get framerate: " + e.Message);
                }


                // Takes the first pair of 2-to-4-digit numbers joined by 'x' anywhere in the
                // output; for example, 1920x1080 gives Width 1920 and Height 1080. The search
                // covers the whole text, not only the video stream line.
                var regSize = new Regex("(\\d{2,4})x(\\d{2,4})");
                var size = regSize.Match(input.RawInfo);
                if (size.Success)
                {

                    int width = 0;
                    int height = 0;
                    int.TryParse(size.Groups[1].Value, out width);
                    int.TryParse(size.Groups[2].Value, out height);
                    input.Width = width;
                    input.Height = height;
                    Logger.Debug(string.Format("Size: {0}x{1}", width, height));
                    input.isValid = true;
                }
                else
                {
                    Logger.Debug("Cannot get size");
                }
                input.infoGathered = true;

            }
            catch (Exception ex)
            {
                Logger.Debug("Exception: " + ex.Message);
            }
        }

        

        /// <summary>
        /// Progress callback that the convert methods pass to RunProcess. Lines that ParseLine
        /// rejects, such as stream info, raise no event.
        /// </summary>
        public void ShowConvertStatus(string line)
        {
            ConvertStatus status = ConvertStatus.ParseLine(line);
            if (status != null)
            {
                if (ConvertStatusUpdate != null)
                {
                    ConvertStatusUpdate(this, status);
                }
            }
        }

        /// <summary>
        /// To convert a video file
        /// </summary>
        /// <param name="inputPath">Path of file want to convert</param>
        /// <returns>OutputPackage</returns>
        public async Task<OutputPackage> ConvertVideoFile(string inputPath, string taskid, string fileBaseName, string Parameters, string extension)
        {
            VideoFile input = null;
            try
            {
                // A VideoFile that cannot be constructed is reported as a package that failed
                // without being killed, rather than as an exception.
                input = new VideoFile(inputPath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ConvertVideoFile, create VideoFile");
                return new OutputPackage() { Success = false, IsKilled = false};
            }
            return await ConvertVideoFile(input, taskid,fileBaseName, Parameters, extension);
        }


        public async Task<OutputPackage> GetVideoPreviewImage(VideoFile input, string taskid, string fileBaseName, string previewPath, int maxWidth = 0, int maxHeight = 0)
        {
            // Info is probed first when missing, because the seek time and frame size are taken
            // from Duration, Width and Height.
            if (!input.infoGathered)
            {
                await GetVideoInfo(input);
            }

            // The PNG goes to a unique name under ConfigurationPath. Its path is returned, not a
            // loaded image. The placeholder is deleted here, though -y would also let ffmpeg
            // overwrite it.
            string previewImagePath = GetUniqueFileName(ConfigurationPath, fileBaseName, "png", true);
            if (System.IO.File.Exists(previewImagePath))
            {
                System.IO.File.Delete(previewImagePath);
            }

            //Preview

            //00:06:55.88
            TimeSpan time = input.Duration;
            // The seek point is a third of the duration, rounded to whole seconds and capped at 3.
            // A 6-second clip seeks to 2; a 6:55 clip gives 138, which becomes 3.
            time = TimeSpan.FromTicks(time.Ticks / 3);
            int ss = (int)Math.Round(time.TotalSeconds, 0);
            if (ss > 3)
            {
                ss = 3;
            }
            int width = input.Width;
            int height = input.Height;
            Logger.Debug(string.Format("Video original size: {0}x{1}", width, height));

            // Scales the longer side down to 240 while keeping the aspect ratio and truncates the
            // other side: 1920x1080 gives 240x135, and 1080x1920 gives 135x240. Square frames take
            // the else branch, and frames already within 240 keep their size.
            if (width > height)  // original is a landscape
            {
                if (width > 240) //give preview a limit
                {
                    height = (int)(height / (width / 240.0));
                    width = 240;
                    Logger.Debug(string.Format("width>height && width>240,   Preview image size: {0}x{1}", width, height));
                }

            }
            else
            {
                if (height > 240)
                {
                    width = (int)(width / (height / 240.0));
                    height = 240;
                    Logger.Debug(string.Format("height>width && height>240,   Preview image size: {0}x{1}", width, height));
                }
            }
            // Putting -ss before -i seeks in the input, and -noaccurate_seek lets ffmpeg start
            // from a nearby seek point instead of decoding up to the exact time. -vframes 1 writes
            // a single frame.
            string command = string.Format("-y -noaccurate_seek -ss {0} -i \"{1}\" -hide_banner -vframes 1 -s {2}x{3} \"{4}\"", ss, input.Path, width, height, previewImagePath);


            string ou = await RunProcess(command, null);
            var result = new OutputPackage();
            result.RawOutput = ou;
            // Success depends only on the image file existing. Otherwise Success stays false, and
            // RawOutput holds ffmpeg's text for diagnosis.
            if (System.IO.File.Exists(previewImagePath))
            {
                result.Success = true;
                result.PreviewImage = null;
                result.PreviewImagePath = previewImagePath;
            }

            return result;
        }


        /// <summary>
        /// To convert a video file
        /// </summary>
        /// <param name="input">the VideoFile instance want to convert</param>
        /// <returns></returns>
        public async Task<OutputPackage> ConvertVideoFile(VideoFile input, string taskid, string fileBaseName, string Parameters, string extension)
        {
            var ou = new OutputPackage();


            // Output goes to a unique name in WorkingPath with the given extension. ffmpeg also
            // infers the container from that extension unless Parameters choose a format.
            string outVideoPath = GetUniqueFileName(WorkingPath, fileBaseName, extension, true);
            if (System.IO.File.Exists(outVideoPath))
            {
                System.IO.File.Delete(outVideoPath);
            }

            // Parameters are inserted verbatim between the input and the output path, so they act
            // as output options. -y lets ffmpeg write the output without an overwrite prompt.
            string command = "-y -hide_banner -i \"" + input.Path + "\" " + Parameters + " \"" + outVideoPath + "\"";
            string cmdout = await RunProcess(command, taskid, true, ShowConvertStatus);

            // Apart from the kill case, Success depends only on the output file existing, not on
            // ffmpeg's exit code. FileLength is then read from disk.
            if (cmdout == KilledTag)
            {
                ou.Success = false;
                ou.IsKilled = true;
            }
            else if (System.IO.File.Exists(outVideoPath))
            {
                var flInfo = new System.IO.FileInfo(outVideoPath);
                ou.FileLength = flInfo.Length;
                ou.OutputFile = outVideoPath;
                ou.Success = true;
            }
            return ou;
        }



        /// <summary>
        /// To convert an audio file
        /// </summary>
        /// <param name="inputPath">Path of file want to convert</param>
        /// <returns>OutputPackage</returns>
        public async Task<OutputPackage> ConvertAudioFile(string inputPath, string taskid, string fileBaseName, string Parameters, string extension)
        {
            var ou = new OutputPackage();

            // Audio output goes to AudioSaveFolderPath rather than WorkingPath.
            string outAudioPath = GetUniqueFileName(AudioSaveFolderPath, fileBaseName, extension, true);
            if (System.IO.File.Exists(outAudioPath))
            {
                System.IO.File.Delete(outAudioPath);
            }

            // -vn comes after Parameters and drops any video stream, so even video input produces
            // an audio-only file.
            string command = "-y -hide_banner -i \"" + inputPath + "\" " + Parameters + " -vn \"" + outAudioPath + "\"";
            string cmdout = await RunProcess(command, taskid, true, ShowConvertStatus);

            if (cmdout == KilledTag)
            {
                ou.Success = false;
                ou.IsKilled = true;
            }
            else if (System.IO.File.Exists(outAudioPath))
            {
                var flInfo = new System.IO.FileInfo(outAudioPath);
                ou.FileLength = flInfo.Length;
                ou.OutputFile = outAudioPath;
                ou.Success = true;
            }
            return ou;
        }

        /// <summary>
        /// To convert a video file
        /// </summary>
        /// <param name="inputPath">Path of file want to convert</param>
        /// <returns></returns>
        public async Task<OutputPackage> ConvertToMP4(string inputPath, string taskid, IDictionary<string, object> Parameters)
        {
            VideoFile input = null;
            try
            {
                // Unlike ConvertVideoFile(string), a VideoFile constructor failure here reaches
                // the caller as an exception.
                input = new VideoFile(inputPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return await ConvertToMP4(input, taskid);

        }
        /// <summary>
        /// To convert a video file
        /// </summary>
        /// <param name="input">the VideoFile instance want to convert</param>
        /// <returns></returns>
        public async Task<OutputPackage> ConvertToMP4(VideoFile input, string taskid)
        {
            // Probing first supplies the Duration used for the preview seek. Subscribers get the
            // filled VideoFile before any ffmpeg run starts.
            if (!input.infoGathered)
            {
                await GetVideoInfo(input);
                if (VideoFileInfoUpdate != null)
                {
                    VideoFileInfoUpdate(null, input);
                }
            }

            OutputPackage ou = new OutputPackage();
            // One GUID names both the preview PNG and the MP4, so the two files in WorkingPath can
            // be paired by name.
            string fileid = Guid.NewGuid().ToString();
            string previewName = fileid + ".png";
            string mp4name = fileid + ".mp4";

            //Preview

            //00:06:55.88
            TimeSpan time = input.Duration;
            // Here the seek is a full third of the duration with no cap, so 6:55 gives 138
            // seconds. Because -ss comes after -i, ffmpeg decodes up to that time, which is exact
            // but reads the file up to that point.
            time = TimeSpan.FromTicks(time.Ticks / 3);
            int ss = (int)Math.Round(time.TotalSeconds, 0);
            string previewImagePath = System.IO.Path.Combine(WorkingPath, previewName);
            if (System.IO.File.Exists(previewImagePath))
            {
                System.IO.File.Delete(previewImagePath);
            }
            string command = string.Format("-i \"{0}\" -hide_banner -ss {1}  -vframes 1 -s {2}x{3} \"{4}\"", input.Path, ss, PreviewImageWidth, PreviewImageHeight, previewImagePath);
            // The preview run passes no task id, so it is not registered and cannot be stopped by
            // KillConvertProcess.
            string previewOutput = await RunProcess(command, null);

            ou.RawOutput = previewOutput;
            if (System.IO.File.Exists(previewImagePath))
            {
                // The image is loaded through memory so the PNG on disk stays unlocked.
                ou.PreviewImage = LoadImageFromFile(previewImagePath);
            }


            //CONVERT
            string outVideoPath = System.IO.Path.Combine(WorkingPath, mp4name);
            if (System.IO.File.Exists(outVideoPath))
            {
                System.IO.File.Delete(outVideoPath);
            }

            // Uses fixed H.264 video and AAC audio. Unlike the preview run, this run is registered
            // under taskid, so it can be killed and it reports progress through ShowConvertStatus.
            command = "-i \"" + input.Path + "\" -hide_banner -vcodec h264 -acodec aac \"" + outVideoPath + "\"";
            previewOutput = await RunProcess(command, taskid, true, ShowConvertStatus);

            // KilledTag is checked first, as in ConvertVideoFile. An empty string is what
            // RunProcess returns after an exception, so the next check covers a failed start as
            // well as a missing output file.
            if (previewOutput == KilledTag)
            {
                ou.Success = false;
                ou.IsKilled = true;
            }
            else if (previewOutput != string.Empty && System.IO.File.Exists(outVideoPath))
            {
                ou.OutputFile = outVideoPath;
                ou.Success = true;
            }
            else
            {
                ou.Success = false;
            }




            return ou;
        }
    }

    /// <summary>
    /// Holds one progress snapshot parsed from an ffmpeg stderr status line. Fields the line lacks
    /// stay at 0, TimeSpan.Zero or an empty string.
    /// </summary>
    public class ConvertStatus
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public int frame;
        public double fps;
        public long size;
        public TimeSpan time;
        public string bitrate;
        public double speed;

        /// <summary>
        /// Take the line 'frame= 5003 fps= 25 q=28.0 size= 467kB time=00:03:20.12 bitrate=
        /// 549.7kbits/s speed=1.2x': it yields frame 5003 and bitrate '549.7kbits/s', with fps,
        /// time and speed converted by Formats. A line with no positive time, frame or speed, such
        /// as stream info, returns null; fps or bitrate alone is not enough.
        /// </summary>
        public static ConvertStatus ParseLine(string line)
        {
            ConvertStatus item = new ConvertStatus();
            item.frame = ConvertStatus.GetFrame(line);
            item.fps = ConvertStatus.GetFPS(line);
            item.time = ConvertStatus.GetTime(line);
            item.speed = ConvertStatus.GetSpeed(line);
            item.bitrate = ConvertStatus.GetBitrate(line);
            if (item.time > TimeSpan.Zero || item.frame > 0 || item.speed > 0)
            {
                return item;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Parse errors such as an overflowing count fall back to 0, which ParseLine treats as no
        /// frame count.
        /// </summary>
        private static int GetFrame(string line)
        {
            try
            {
                //frame= 5003
                string regString = @"frame=\s*([0-9]+)";
                Match m = Regex.Match(line, regString);
                if (m.Success)
                {
                    return int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture.NumberFormat);
                }
                return 0;
            }
            catch (Exception ex)
            {

                return 0;
            }
        }

        /// <summary>
        /// Returns the raw token after 'bitrate=' including its unit, or an empty string; no number
        /// is extracted.
        /// </summary>
        private static string GetBitrate(string line)
        {
            //bitrate= 207.7kbits/s
            string regString = @"bitrate=\s*([^\s]+)";
            Match m = Regex.Match(line, regString);
            if (m.Success)
            {
                return m.Groups[1].Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// The capture accepts digits and dots only, and any exception from Formats.GetDouble gives
        /// 0.
        /// </summary>
        private static double GetFPS(string line)
        {
            try
            {
                //size=     467kB time=6.96 bitrate= 549.7kbits/s" 
                string regString = @"fps=\s*([0-9\.]+)";
                Match m = Regex.Match(line, regString);
                if (m.Success)
                {
                    return Formats.GetDouble(m.Groups[1].Value);
                }
                return 0;
            }
            catch (Exception ex)
            {

                return 0;
            }
        }

        /// <summary>
        /// The capture keeps digits, colons and dots, such as '00:03:20.12'. Converting it is left
        /// to Formats.GetTimeSpan.
        /// </summary>
        private static TimeSpan GetTime(string line)
        {
            //size=     467kB time=6.96 bitrate= 549.7kbits/s" 
            string regString = @"time=\s*([0-9\:\.]+)";
            Match m = Regex.Match(line, regString);
            if (m.Success)
            {
                return Formats.GetTimeSpan(m.Groups[1].Value);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// The trailing 'x' is required, so 'speed=N/A' does not match and gives 0.
        /// </summary>
        private static double GetSpeed(string line)
        {
            try
            {
                //size=     467kB time=6.96 bitrate= 549.7kbits/s" 
                string regString = @"speed=\s*([0-9\.]+)x";
                Match m = Regex.Match(line, regString);
                if (m.Success)
                {
                    return Formats.GetDouble(m.Groups[1].Value);
                }
                return 0;
            }
            catch (Exception ex)
            {

                return 0;
            }
        }
    }


    /// <summary>
    /// Result of a preview or conversion call. Success and IsKilled default to false, and IsKilled
    /// is set only when RunProcess returned KilledTag. OutputFile and PreviewImagePath are filled
    /// only when the matching file exists.
    /// </summary>
    public class OutputPackage
    {
        public string OutputFile { get; set; }
        public long FileLength { get; set; }
        /// <summary>
        /// ConvertToMP4 fills PreviewImage. GetVideoPreviewImage leaves it null and sets
        /// PreviewImagePath instead.
        /// </summary>
        public Image PreviewImage { get; set; }

        public string PreviewImagePath { get; set; }

        /// <summary>
        /// Set only by the preview paths. ConvertToMP4 stores the preview run's text, not the
        /// conversion's; ConvertVideoFile and ConvertAudioFile leave it null.
        /// </summary>
        public string RawOutput { get; set; }

        public bool Success { get; set; }

        public bool IsKilled{get;set;}
    }

    /// <summary>
    /// Audio Encoder lib
    /// </summary>
    public class AudioEncoder
    {
        /// <summary>
        /// The encoder name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Codec ID. Use this ID to encode audio.
        /// </summary>
        public string CodecID { get; set; }
        /// <summary>
        /// Supported channels
        /// </summary>
        public List<int> SupportedChannels { get; set; }
        /// <summary>
        /// Supported samplerates
        /// </summary>
        public List<int> SupportedSamplerates { get; set; }

        /// <summary>
        /// Supported bitrates (KB)
        /// </summary>
        public List<double> SupportedBitratesKB { get; set; }

        /// <summary>
        /// Additional ffmepg params to use with encoder (like -aac_coder twoloop)
        /// </summary>
        public string Additional { get; set; }

        /// <summary>
        /// Builds an encoder from an XML element's attributes; a node that is not an element gives
        /// null. Missing name, codec or additional attributes become empty strings, because
        /// GetAttribute returns empty for absent attributes. channels and samplerates must be
        /// comma-separated integers, so '1,2' gives [1, 2], while an empty or missing attribute
        /// splits into one empty entry that makes int.Parse throw out of this method.
        /// </summary>
        public static AudioEncoder FromXmlNode(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element != null)
            {
                AudioEncoder item = new AudioEncoder();
                item.Name = element.GetAttribute("name");
                item.CodecID = element.GetAttribute("codec");
                item.Additional = element.GetAttribute("additional");
                item.SupportedChannels = new List<int>();
                foreach (string ch in element.GetAttribute("channels").Split(new char[] { ',' }))
                {
                    item.SupportedChannels.Add(int.Parse(ch));
                }
                item.SupportedSamplerates = new List<int>();
                foreach (string sam in element.GetAttribute("samplerates").Split(new char[] { ',' }))
                {
                    item.SupportedSamplerates.Add(int.Parse(sam));
                }
                item.SupportedBitratesKB = new List<double>();
                foreach (string bit in element.GetAttribute("bitrates").Split(new char[] { ',' }))
                {
                    double br = 0;
                    try
                    {
                        // Parses with the invariant culture first, as the format file writes, and
                        // retries with the current culture only if that throws.
                        br = double.Parse(bit, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch(Exception ex)
                    {
                        // If this current-culture parse also fails, the exception is not caught
                        // and leaves FromXmlNode.
                        br = double.Parse(bit);
                    }
                    item.SupportedBitratesKB.Add(br);
                }

                return item;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Makes a deep copy. Each non-null list is copied into a new list, so edits to the
        /// duplicate's lists do not touch the original, and null lists stay null. Strings are
        /// shared, which is harmless because they are immutable.
        /// </summary>
        public AudioEncoder Duplicate()
        {
            var duplicate = new AudioEncoder();
            duplicate.Name = Name;
            duplicate.CodecID = CodecID;
            
            if (SupportedChannels != null)
            {
                duplicate.SupportedChannels = new List<int>();
                foreach (var channel in SupportedChannels)
                {
                    duplicate.SupportedChannels.Add(channel);
                }
            }

            if (SupportedSamplerates != null)
            {
                duplicate.SupportedSamplerates = new List<int>();
                foreach (var sample in SupportedSamplerates)
                {
                    duplicate.SupportedSamplerates.Add(sample);
                }
            }

            if (SupportedBitratesKB != null)
            {
                duplicate.SupportedBitratesKB = new List<double>();
                foreach (var bitrate in SupportedBitratesKB)
                {
                    duplicate.SupportedBitratesKB.Add(bitrate);
                }
            }

            duplicate.Additional = Additional;

            return duplicate;
        }
    }

    /// <summary>
    /// Video Encoder lib
    /// </summary>
    public class VCEncoder
    {
        /// <summary>
        /// The encoder name
        /// </summary>
        public string EncoderName { get; set; }

        /// <summary>
        /// The Codec ID. Use this ID to encode video.
        /// </summary>
        public string Codecs { get; set; }
        /// <summary>
        /// Max supported height
        /// </summary>
        public int MaxSupportedHeight { get; set; }
        /// <summary>
        /// Max supported framerate
        /// </summary>
        public double MaxSupportedFramerate { get; set; }

        /// <summary>
        /// Supported audio encoder names
        /// </summary>
        public List<string> SupportedAudioNames { get; set; }

        /// <summary>
        /// Bits per pixel
        /// </summary>
        public double BPP { get; set; }

        /// <summary>
        /// Non-element nodes give null. maxheight is passed straight to Formats.GetInt without a
        /// catch. maxframerate and bpp fall back to 30 and 0.16 when the attribute is missing or
        /// parsing throws.
        /// </summary>
        public static VCEncoder FromXmlNode(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element != null)
            {
                VCEncoder item = new VCEncoder();
                item.EncoderName = element.GetAttribute("name");
                item.Codecs = element.GetAttribute("codec");
                item.MaxSupportedHeight = Formats.GetInt(element.GetAttribute("maxheight"));
                try
                {
                    string attribute = element.GetAttribute("maxframerate");
                    if (!string.IsNullOrEmpty(attribute))
                    {
                        item.MaxSupportedFramerate = Formats.GetDouble(attribute);
                    }
                    else
                    {
                        item.MaxSupportedFramerate = 30;
                    }

                }
                catch (Exception ex)
                {
                    item.MaxSupportedFramerate = 30;
                }

                try
                {
                    if (string.IsNullOrEmpty(element.GetAttribute("bpp")))
                    {
                        item.BPP = 0.16;
                    }
                    else
                    {
                        item.BPP = Formats.GetDouble(element.GetAttribute("bpp"));
                    }
                }
                catch (Exception ex)
                {
                    item.BPP = 0.16;
                }

                try
                {
                    // A missing audio attribute gives an empty list. Otherwise names are split on
                    // commas exactly as written, with no trimming, so 'aac, mp3' keeps the leading
                    // space in ' mp3'.
                    string attribute = element.GetAttribute("audio");
                    if (string.IsNullOrEmpty(attribute))
                    {
                        item.SupportedAudioNames = new List<string>();
                    }
                    else
                    {
                        item.SupportedAudioNames = attribute.Split(new char[] { ',' }).ToList();
                    }
                }
                catch (Exception ex)
                {
                    item.BPP = 0.16;
                }

                return item;
            }
            else
            {
                return null;
            }
        }

    }


    /// <summary>
    /// Video supported size
    /// </summary>
    public class VCResolution
    {
        /// <summary>
        /// Plain width and height pair with no validation; both default to 0.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }

    }

}
