/*
 * Holds two values of independent types as one mutable pair, with no behaviour.
 */
namespace SolvaLix.Gemini.Commons.Entity
{
    public class PairBag<F, S>
    {
        public F First { get; set; }

        public S Second { get; set; }
    }
}
