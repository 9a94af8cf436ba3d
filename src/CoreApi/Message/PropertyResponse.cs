/*
 * One page of property items, with its page number and whether more pages follow.
 */
using System.Collections.Generic;

namespace CoreApi.Message
{
    public class PropertyResponse<T>
    {
        public int PageNum { get; set; }
        public bool HasMore { get; set; }
        public List<T> Properties { get; set; }
    }
}
