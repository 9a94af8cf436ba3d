/*
 * Adds to the Sif base a supplier list of DirectPropertyV21 items.
 */
using System.Collections.Generic;

namespace CoreApi.Model
{
    public class SlaughterhouseV21 : SlaughterhouseJsonBase
    {
        public List<DirectPropertyV21> Suppliers { get; set; }
    }
}
