namespace RaldaLor.Utils
{
    /// <summary>
    /// Features with a free trial; each name is the settings key of its trial counter.
    /// </summary>
    public enum TrialItem
    {
        CompressImage,
        CompressVideo,
        CompressPDF,
        PreviewImage
    }
}
