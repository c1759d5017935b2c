namespace RaldaLor.Models
{
    /// <summary>
    /// Values follow the declaration order from 0, so inserting a member shifts later ones.
    /// </summary>
    public enum FileType
    {
        Directory,
        File,
        Drives,
        DirectoryOnDesktop,
        SpecialFolderDesktop,
        SpecialFolderMyComputer,
        SpecialFolderMyDocuments,
        SpecialFolderMyDownloads,
        SpecialFolderMyMusic,
        SpecialFolderMyPictures,
        SpecialFolderMyVideos
    }
}
