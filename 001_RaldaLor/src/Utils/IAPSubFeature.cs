namespace RaldaLor.Utils
{
    /// <summary>
    /// The paid feature a purchase prompt was opened for.
    /// </summary>
    public enum IAPSubFeature
    {
        ImagePreview,
        SafeExtraction,
        PasswordManager,
        RemoveAds
    }
}
