/*
 * Plain record of four strings, Name, Key, Link and Analyze, without behaviour.
 */
namespace DorreTor.Data
{
    public class AdData
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string Link { get; set; }
        public string Analyze { get; set; }
    }
}
