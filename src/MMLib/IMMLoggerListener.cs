namespace MMLib
{
    /// <summary>
    /// Receives every message MMLogger lets through, already prefixed with its channel.
    /// </summary>
    public interface IMMLoggerListener
    {
        void Log(string message);
    }
}
