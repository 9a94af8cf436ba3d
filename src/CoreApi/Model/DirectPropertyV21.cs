/*
 * Adds suppliers in the V2 shape, which has no Suppliers, so nesting stops there.
 */
using System.Collections.Generic;

namespace CoreApi.Model
{
    public class DirectPropertyV21 : DirectPropertyV2
    {
        public List<DirectPropertyV2> Suppliers { get; set; }
    }
}
