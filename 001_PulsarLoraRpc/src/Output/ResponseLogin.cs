/*
 * Holds the token from a login reply; CreateSession stores jwt and builds its Bearer header from
 * it, and treats a null result as a failed login.
 */
using Newtonsoft.Json;

namespace Pulsar.LoraRpc.Output
{
    #region Data contracts

    internal class ResponseLogin
    {
        public string jwt;

        public static ResponseLogin DeserializeJSON(string json_string)
        {
            try
            {
                return JsonConvert.DeserializeObject<ResponseLogin>(json_string);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }
    }

    #endregion
}
