/*
 * Body of the login request: ToString serializes only username and password and leaves out Prefix,
 * the endpoint path; serializing throws JsonSerializationException if either value is null,
 * because both are marked Required.Always.
 */
using Newtonsoft.Json;

namespace Pulsar.LoraRpc.Input
{
    public class LoginRpc
    {
        public LoginRpc()
        {
            Prefix = "/api/internal/login";
        }

        [JsonIgnore]
        public string Prefix { get; private set; }

        [JsonProperty("username", Required = Required.Always)]
        public string User { get; set; }

        [JsonProperty("password", Required = Required.Always)]
        public string Password { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
