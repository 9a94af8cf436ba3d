/*
 * Adds to the Sif base a supplier list of DirectPropertyV1 items.
 */
using System.Collections.Generic;

namespace CoreApi.Model
{
    public class SlaughterhouseV1 : SlaughterhouseJsonBase
    {
        public List<DirectPropertyV1> Suppliers { get; set; }
    }
}
