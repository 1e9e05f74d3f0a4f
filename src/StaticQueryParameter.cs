/*
 * IQueryParameter with plain settable name and value strings, nothing computed on read.
 */
namespace ProjectAutomata
{
    public class StaticQueryParameter : IQueryParameter
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
