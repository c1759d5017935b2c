namespace RaldaLor.Utils
{
    public enum UserGuideType
    {
        All,
        Compress,
        Extract,
        PasswordMgmt,
        PreviewFile
    }

    /// <summary>
    /// Stand-in: the online user guide is a host that is not part of this repository and no guide
    /// address exists in it, so a request is only counted and nothing is opened.
    /// </summary>
    public static class UserGuideUtils
    {
        public static void ShowUserGuide(UserGuideType type, string source)
        {
            GAManager.SendEvent("UserGuide", type.ToString(), source);
        }
    }
}
