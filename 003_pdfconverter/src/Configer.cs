using pdfconverter.SyncfusionFunc;
using System.Windows.Controls;
using static System.IO.Path;

namespace pdfconverter
{
    /// <summary>
    /// Codes are explicit: 0 is invalid, 1–8 export from PDF, 9–12 convert to PDF, and 13–14 merge
    /// and split. The to-PDF order differs from ConvertFunctionType (WordToPDF is 11 here but 1
    /// there), so the two enums must not be cast into each other.
    /// </summary>
    public enum FileCovertType
    {
        /// <summary>
        /// 无效的转换
        /// </summary>
        Invalid = 0x0000,

        #region PDF导出
        /// <summary>
        /// pdf转word
        /// </summary>
        PDFToWord = 0x0001,

        /// <summary>
        /// pdf转rtf
        /// </summary>
        PDFToRtf = 0x0002,

        /// <summary>
        /// pdf转Xls
        /// </summary>
        PDFToXls = 0x0003,

        /// <summary>
        /// pdf转Html
        /// </summary>
        PDFToHtml = 0x0004,

        /// <summary>
        /// pdf转Xml
        /// </summary>
        PDFToXml = 0x0005,

        /// <summary>
        /// pdf转Text
        /// </summary>
        PDFToText = 0x0006,

        /// <summary>
        /// pdf转Png
        /// </summary>
        PDFToPng = 0x0007,

        /// <summary>
        /// pdf转Jpeg
        /// </summary>
        PDFToJpeg = 0x0008,
        #endregion

        #region 其他转PDF文件
        /// <summary>
        /// 图片转换为Pdf文件
        /// </summary>
        ImageToPDF = 0x0009,

        /// <summary>
        /// Excel转Pdf文件
        /// </summary>
        ExcelToPDF = 0x000A,

        /// <summary>
        /// Word转Pdf文件
        /// </summary>
        WordToPDF = 0x000B,

        /// <summary>
        /// Ppt转Pdf文件
        /// </summary>
        PPTToPDF = 0x000C,
        #endregion

        #region Pdf导出其他结果
        /// <summary>
        /// pdf文件合并
        /// </summary>
        PDFMerge = 0x000D,

        /// <summary>
        /// pdf文件拆分
        /// </summary>
        PDFSplit = 0x000E,
        #endregion
    }

    /// <summary>
    /// ConvertInit is 0, so an unset status reads as the initial state.
    /// </summary>
    public enum FileCovertStatus
    {
        /// <summary>
        /// 初始化
        /// </summary>
        ConvertInit = 0x0000,

        /// <summary>
        /// 正在加载文件
        /// </summary>
        ConvertLoading = 0x0001,

        /// <summary>
        /// 文件加载完成
        /// </summary>
        ConvertLoaded = 0x0002,

        /// <summary>
        /// 文件不支持转换
        /// </summary>
        ConvertUnsupport = 0x0003,

        /// <summary>
        /// 转换中
        /// </summary>
        ConvertCoverting = 0x0004,

        /// <summary>
        /// 转换失败
        /// </summary>
        ConvertFail = 0x0005,

        /// <summary>
        /// 转换成功
        /// </summary>
        ConvertSucc = 0x0006,
    }

    /// <summary>
    /// Invalid is 0, so an unset format is invalid. Docx through Jpeg take 1–8, in the same order
    /// as PDFToWord through PDFToJpeg in FileCovertType. For example, Docx and PDFToWord are both
    /// 1.
    /// </summary>
    public enum OutputFormat
    {
        Invalid = 0,
        Docx,
        Rtf,
        Xls,
        Html,
        Xml,
        Text,
        Png,
        Jpeg
    }

    /// <summary>
    /// Values are implicit, counting from 0 in declaration order. Inserting a member shifts every
    /// value after it.
    /// </summary>
    public enum OCRLanguageID
    {
        Arabic,
        Bulgarian,
        Catalan,
        ChineseSimplified,
        ChineseTraditional,
        Croatian,
        Czech,
        Danish,
        Dutch,
        English,
        Estonian,
        Finish,
        French,
        German,
        Hungarian,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Latvian,
        Lithuanian,
        Norwegian,
        Polish,
        Portuguese,
        Romanian,
        Russian,
        Slovak,
        Slovenian,
        Spanish,
        Swedish,
        Turkish
    }

    /// <summary>
    /// Custom is 0 and is therefore the default mode.
    /// </summary>
    public enum SplitRangeMode
    {
        Custom = 0,

        Fixed,
    }

    /// <summary>
    /// Word is 0 and the default, and PDF is 4.
    /// </summary>
    public enum SourceFileType
    {
        Word = 0,

        Excel,

        PPT,

        Image,

        PDF,
    }
}
