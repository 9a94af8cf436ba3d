/*
 * Options read through IOptions: server address, login user, JSON naming languages, and API
 * version.
 */
using CoreApi;

namespace BraroTor
{
    public class ClientOptions
    {
        public string ApiUrl { get; set; }
        public string UserId { get; set; }
        public string ServerLanguage { get; set; }
        public string OutputLanguage { get; set; }
        public string ApiVersion { get; set; } = "v10";
    }
}
