/*
 * Carries the one Token string that the /api/jwt post must hold non-empty.
 */
namespace CoreApi.Message
{
    public class ApiAuthorizationRequest
    {
        public string Token { get; set; }
    }
}
