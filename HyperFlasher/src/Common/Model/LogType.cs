namespace HyperFlasher.Common.Model
{
    public enum LogType
    {
        None,
        Warning,
        Error,
        Success
    }
}
