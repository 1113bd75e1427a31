namespace Solvalix.Foundation.Commons.Core
{
    /// <summary>
    /// A plain mutable pair of values, with no equality of its own.
    /// </summary>
    public class PairBag<F, S>
    {
        public PairBag()
        {
        }

        public PairBag(F first, S second)
        {
            First = first;
            Second = second;
        }

        public F First { get; set; }

        public S Second { get; set; }
    }
}
