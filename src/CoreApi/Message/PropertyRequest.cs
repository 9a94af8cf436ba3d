/*
 * Has no members; the resolver test expects it written as {}.
 */
namespace CoreApi.Message
{
    public class PropertyRequest
    {
    }
}
