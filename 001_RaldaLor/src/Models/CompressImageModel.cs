/*
 * Holds the bindable state of one image queued for compression, and supplies two WPF value
 * converters used with it. Each property setter goes through SetProperty from the shared
 * Utils.BindableBase. Setting CompressMode to 0, 1 or 2 resets the shown compressed size to "--"
 * and moves the compression level to Low, Medium or High. CompressionCustomLevelToInt converts
 * between that level and the same 0–2 index, and CompressVideoStatusToStr turns a compression
 * status into a localized display string.
 */
namespace RaldaLor.Models
{
    using System;

    public class CompressImageModel : Utils.BindableBase
    {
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

        /// <summary>
        /// Index of the chosen compression mode; only 0, 1 and 2 are mapped to a level below.
        /// </summary>
        private int compressMode;

        public int CompressMode
        {
            get { return compressMode; }
            set
            {
                SetProperty(ref compressMode, value);

                // Any mode change, even to a value outside 0–2, clears the shown compressed size
                // to the placeholder "--" before the level is updated.
                CompressedFileSize = "--";

                switch (value)
                {
                    case 0:
                        // Writes the backing field directly instead of going through
                        // CompressionLevel, and passes "CompressMode" as the name argument to
                        // SetProperty. For example, setting 2 stores High.
                        SetProperty(ref compressionLevel, Utils.CompressionCustomLevel.Low, "CompressMode");
                        break;
                    case 1:
                        SetProperty(ref compressionLevel, Utils.CompressionCustomLevel.Medium, "CompressMode");
                        break;
                    case 2:
                        SetProperty(ref compressionLevel, Utils.CompressionCustomLevel.High, "CompressMode");
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Two-way converter between a compression level and the index 0 (Low), 1 (Medium) or 2 (High),
    /// the same numbering that CompressMode uses.
    /// </summary>
    public class CompressionCustomLevelToInt : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws when value is null.
            var cs = (Utils.CompressionCustomLevel)value;
            switch (cs)
            {
                case Utils.CompressionCustomLevel.Low:
                    return 0;
                case Utils.CompressionCustomLevel.Medium:
                    return 1;
                case Utils.CompressionCustomLevel.High:
                    return 2;
            }
            // Any level outside the three cases falls back to 1, so the index shows Medium.
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed int; null or another boxed numeric type such as a
            // long throws.
            int cs = (int)value;
            switch (cs)
            {
                case 0:
                    return Utils.CompressionCustomLevel.Low;
                case 1:
                    return Utils.CompressionCustomLevel.Medium;
                case 2:
                    return Utils.CompressionCustomLevel.High;
            }
            // Indexes outside 0–2 map back to Medium, matching the fallback in Convert.
            return Utils.CompressionCustomLevel.Medium;
        }
    }

    /// <summary>
    /// One-way converter that turns a compression status into a localized label from the
    /// application resources.
    /// </summary>
    public class CompressVideoStatusToStr : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cs = (Utils.CompressionStatus)value;
            // Stays empty for any status not listed below, so such items show no label.
            string state = "";

            switch (cs)
            {
                case Utils.CompressionStatus.Loading:
                    state = RaldaLor.Properties.Resources.CompressItemStatusLoadingText;
                    break;
                case Utils.CompressionStatus.Loaded:
                    state = RaldaLor.Properties.Resources.CompressItemStatusLoadedText;
                    break;
                case Utils.CompressionStatus.Succeed:
                    state = RaldaLor.Properties.Resources.CompressItemStatusCompressSuccText;
                    break;
                case Utils.CompressionStatus.Compressing:
                    state = RaldaLor.Properties.Resources.CompressItemStatusCompressingText;
                    break;
                case Utils.CompressionStatus.Failed:
                    state = RaldaLor.Properties.Resources.CompressItemStatusCompressFaildText;
                    break;
                case Utils.CompressionStatus.FileInvalid:
                    state = RaldaLor.Properties.Resources.CompressItemStatusInvalidFileText;
                    break;
            }

            return state;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A label cannot be turned back into a status, so bindings using this converter must
            // not write back.
            throw new NotSupportedException();
        }
    }
}
