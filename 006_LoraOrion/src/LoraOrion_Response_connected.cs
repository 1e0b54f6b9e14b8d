/*
 * Holds the reply to a connection: status and error_code are bytes carrying the enum values,
 * alongside counts of clients and consumers.
 */
namespace LoraOrion
{
    public class LoraOrion_Response_connected : LoraOrion_Base
    {
        public enum Response_ErrorStatus
        {
            OK = 1,
            ERROR = 2
        }

        public enum Response_error_code
        {
            Auth_error = 1,
            Clients_limit = 2
        }

        public byte status;
        public byte error_code;
        public byte clients_count;
        public byte consumer_count;
    }
}
