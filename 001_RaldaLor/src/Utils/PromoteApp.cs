namespace RaldaLor.Utils
{
    /// <summary>
    /// Partner apps offered for a file type; the name is part of the stored keys.
    /// </summary>
    public enum PromoteApp
    {
        Others,
        PDFX,
        APKInstaller
    }
}
