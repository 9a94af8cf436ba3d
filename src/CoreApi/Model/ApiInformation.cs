/*
 * Holds a version string and a last-update time, which the informacao route fills.
 */
using System;

namespace CoreApi.Model
{
    public class ApiInformation
    {
        public string Version { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
