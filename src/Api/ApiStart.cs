/*
 * Plain holder of three strings, init, data and stat, without logic.
 */
namespace DorreTor.Api
{
    public class ApiStart
    {
        public string init { get; set; }
        public string data { get; set; }
        public string stat { get; set; }
    }
}
