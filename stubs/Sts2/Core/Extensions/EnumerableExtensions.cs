// Stand-in for the host game: small enumerable helpers.
using MegaCrit.Sts2.Core.Random;

namespace MegaCrit.Sts2.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>A shuffle that depends only on the items' order and the stream.</summary>
        public static List<T> StableShuffle<T>(this IEnumerable<T> items, Rng rng) => rng.Shuffle(items);
    }
}

namespace MegaCrit.Sts2.Core.Helpers
{
    public static class SingleEnumerableExtensions
    {
        public static IEnumerable<T> ToSingleEnumerable<T>(this T item) => [item];
    }
}
