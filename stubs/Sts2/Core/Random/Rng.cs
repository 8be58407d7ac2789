// Stand-in for the host game: a seeded random stream, so a run repeats exactly for the same seed.
namespace MegaCrit.Sts2.Core.Random;

public class Rng(int seed)
{
    private readonly System.Random _random = new(seed);

    /// <summary>0 ≤ result &lt; max (0 when max ≤ 0).</summary>
    public int NextInt(int max) => max <= 0 ? 0 : _random.Next(max);

    /// <summary>min ≤ result &lt; max.</summary>
    public int NextInt(int min, int max) => max <= min ? min : _random.Next(min, max);

    public double NextDouble() => _random.NextDouble();

    public T NextItem<T>(IEnumerable<T> items)
    {
        var list = items as IReadOnlyList<T> ?? items.ToList();
        return list.Count == 0 ? default! : list[NextInt(list.Count)];
    }

    public List<T> Shuffle<T>(IEnumerable<T> items)
    {
        var list = items.ToList();
        for (var i = list.Count - 1; i > 0; i--)
        {
            var j = NextInt(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
        return list;
    }
}
