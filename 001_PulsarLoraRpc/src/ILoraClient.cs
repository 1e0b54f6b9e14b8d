/*
 * Contract for opening an authenticated session from a username and password.
 */
namespace Pulsar.LoraRpc
{
    public interface ILoraClient
    {
        bool CreateSession(string user, string password);
    }
}
