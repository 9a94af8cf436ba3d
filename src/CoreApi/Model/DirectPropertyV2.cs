/*
 * Extends PropertyJsonBase with a list of embargo details, each holding a type.
 */
using System.Collections.Generic;

namespace CoreApi.Model
{
    public class DirectPropertyV2 : PropertyJsonBase
    {
        public List<EmbargoDetail> Embargos { get; set; }
    }
}
