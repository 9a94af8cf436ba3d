/*
 * One embargo entry, holding only its type as a string.
 */
namespace CoreApi.Model
{
    public class EmbargoDetail
    {
        public string Type { get; set; }
    }
}
