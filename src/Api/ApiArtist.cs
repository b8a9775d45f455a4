/*
 * Data holder for an artist entry: string fields plus an integer group ID and a boolean
 * allow_delete flag.
 */
namespace DorreTor.Api
{
    public class ApiArtist
    {
        public int group_id { get; set; }
        public string image { get; set; }
        
        public string delete { get; set; }

        public bool allow_delete { get; set; }

        public string status { get; set; }

        public string details { get; set; }

        public string number { get; set; }

    }
}
