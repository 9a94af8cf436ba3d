/*
 * Adds nothing to PropertyJsonBase, so it carries only CarNumber and Embargo.
 */
namespace CoreApi.Model
{
    public class DirectPropertyV1 : PropertyJsonBase
    {
    }
}
