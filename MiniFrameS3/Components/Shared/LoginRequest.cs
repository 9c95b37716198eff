/*
 * Holds the client type code and the client version string for a login.
 */
namespace MiniFrameS3.Components.Shared
{
    public class LoginRequest
    {
        public LoginRequest() { }

        public int ClientType { get; set; }
        public string ClientVersion { get; set; }
    }
}
