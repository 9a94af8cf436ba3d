/*
 * One page of slaughterhouse items, with its page number and whether more pages follow.
 */
using System.Collections.Generic;

namespace CoreApi.Message
{
    public class FrigorificoResponse<T>
    {
        public int PageNum { get; set; }
        public bool HasMore { get; set; }
        public List<T> Slaughterhouses { get; set; }
    }
}
