/*
 * Adds to the Sif base a supplier list of DirectPropertyV2 items.
 */
using System.Collections.Generic;

namespace CoreApi.Model
{
    public class SlaughterhouseV2 : SlaughterhouseJsonBase
    {
        public List<DirectPropertyV2> Suppliers { get; set; }
    }
}
