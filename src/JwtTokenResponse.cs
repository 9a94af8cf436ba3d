/*
 * Reply from the jwt endpoint; only access_token is read.
 */
namespace BraroTor
{
    public class JwtTokenResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }
}
