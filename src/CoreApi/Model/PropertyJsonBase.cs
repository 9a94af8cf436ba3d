/*
 * Base of the DirectProperty classes: a car number and an embargo string.
 */
namespace CoreApi.Model
{
    public class PropertyJsonBase
    {
        public string CarNumber { get; set; }
        public string Embargo { get; set; }
    }
}
