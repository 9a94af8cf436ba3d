/*
 * Base of the Slaughterhouse classes, holding only the Sif string.
 */
namespace CoreApi.Model
{
    public class SlaughterhouseJsonBase
    {
        public string Sif { get; set; }
    }
}
