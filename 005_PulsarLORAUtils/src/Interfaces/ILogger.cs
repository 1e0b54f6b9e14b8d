namespace Pulsar.LORA.Utils.Interfaces
{
    /// <summary>
    /// Sink for the repeater's status and traffic messages.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// запись протокола
        /// </summary>
        /// <param name="message"></param>
        void Commit(string message);
    }
}
