// Stand-in for Wintellect PowerCollections' Pair and Triple: plain classes with settable members (XML-serialisable).
namespace Wintellect.PowerCollections
{
    /// <summary>
    /// A class compared by reference here; in PowerCollections, Pair and Triple are structs
    /// compared by value.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }

    public class Triple<TFirst, TSecond, TThird>
    {
        public Triple(TFirst first, TSecond second, TThird third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }

        public TThird Third { get; set; }
    }
}
