namespace RaldaLor.ViewModels
{
    /// <summary>
    /// Values follow the declaration order from 0; reordering changes them.
    /// </summary>
    public enum ArchiveExtractStatus
    {
        Idle,
        Checking,
        Extracting,
        FinishedSucc,
        FinishedFail
    }

    public enum ArchiveCompressStatus
    {
        Idle,
        Checking,
        Compressing,
        FinishedSucc,
        FinishedFail
    }

    /// <summary>
    /// Values follow the declaration order from 0; reordering changes them.
    /// </summary>
    public enum ArchiveOperateionResult
    {
        Success,
        FailedAfterAutoFillPassword,
        FailedAfterUserInputPassword,
        UserCancelInputPassword,
        FailedWithOtherError,
        FailedWithThreadAccess
    }

    public enum PasswordMgmtWindowState
    {
        SelectPassword,
        EditPassword
    }
}
