/*
 * Describes one list page: its name, colour, type, items, tags, colour choices, sort addresses and
 * paging link. Nested classes group the sort addresses, the colour entries and the per-action
 * counters with their limits. IsAd is the only computed member.
 */
using System.Collections.Generic;

namespace DorreTor.Api
{
    public class ApiList
    {
        public string name { get; set; }

        public string color { get; set; }

        public string type { get; set; }

        public List<ApiItem> data { get; set; }
        public class Url
        {
            public string hot { get; set; }
            public string newest { get; set; }
            public string recommend { get; set; }
        }
        public class Color
        {
            public int id { get; set; }
            public string name { get; set; }
            public string url { get; set; }
        }

        public List<Color> colorlist { get; set; }

        public List<ApiTag> tags { get; set; }

        public ApiLink link { get; set; }

        public Url url { get; set; }

        public string description { get; set; }

        public string image { get; set; }

        public bool recommend { get; set; }

        public List<ApiClickto> clickto { get; set; }

        /// <summary>
        /// True only when clickto is non-null and has at least one entry, so a null list and an
        /// empty list both give false.
        /// </summary>
        public bool IsAd { get { return clickto != null && clickto.Count > 0; } }

        /// <summary>
        /// Shared shape for the loved, download, share and puzzle counters: an address, the current
        /// count and a limit.
        /// </summary>
        public class ApiFav
        {
            public string api { get; set; }
            public int count { get; set; }
            public int limit { get; set; }
        }

        public ApiFav loved { get; set; }

        public ApiFav download { get; set; }

        public ApiFav share { get; set; }

        public ApiFav puzzle { get; set; }
    }
}
