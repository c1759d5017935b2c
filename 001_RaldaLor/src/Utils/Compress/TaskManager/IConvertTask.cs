namespace RaldaLor.Utils.Compress.TaskManager
{
    public enum ConvertStatusEnum
    {
        Ready,
        Waiting,
        Converting,
        Finished
    }

    public enum ConvertResultEnum
    {
        None,
        Success,
        Failure
    }

    /// <summary>
    /// A job the convert queues run one at a time; StartConvert blocks until the job ends.
    /// </summary>
    public interface IConvertTask
    {
        string TaskID { get; }

        ConvertStatusEnum ConvertStatus { get; set; }

        bool StartConvert();

        void CancelConvert();
    }
}
