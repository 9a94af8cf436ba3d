/*
 * Has no members, so Json.NET writes it as an empty object {}.
 */
namespace CoreApi.Message
{
    public class FrigorificoRequest
    {
    }
}
