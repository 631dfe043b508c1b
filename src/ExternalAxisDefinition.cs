namespace PribeVio.Configurator;

// The fourth-axis step, identified by its key.
public sealed class ExternalAxisDefinition
{
    public const string StepKey = "axis";

    // The step's own option keys.
    public const string NoneOption = "none";
    public const string RotaryOption = "rotary";
    public const string TrackOption = "track";

    // The two composites' keys.
    public const string TrackComposite = "track";
    public const string RotaryComposite = "rotary";
    public string CobotReachFeature { get; set; } = "";    // empty = the step never hints
    public TrackRule Track { get; set; } = new();
    public RotaryRule Rotary { get; set; } = new();
}

public sealed class RotaryRule
{
    // The variant with the given key, else the first declared variant.
    public RotaryVariantRule? Variant(string? key) =>
        Variants.FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase)) ??
        Variants.FirstOrDefault();

    public List<RotaryVariantRule> Variants { get; set; } = [];

    public List<string> Parameters { get; set; } = [];

    public List<string> Identity { get; set; } = [];
}

public sealed class RotaryVariantRule
{
    public string Key { get; set; } = "";
    public string? Product { get; set; }
}

// One rotary choice, as the screen presents it.
public sealed record RotaryChoice(string Key, string Name, IReadOnlyList<string> Parameters,
    decimal? Amount, LinePrice State, bool Selected);

// -- Tracked transfer --------------------------------------------

// The tracked-transfer rules: the maximum length, the carriage and the sections a
// track is built from.
public sealed class TrackRule
{
    public int MaxLengthM { get; set; }

    public string? CarriageProduct { get; set; }

    // A track is declared only with a maximum length and at least one section.
    public bool IsDeclared => MaxLengthM > 0 && Sections.Count > 0;

    public List<TrackSectionRule> Sections { get; set; } = [];

    // The default count per section key; a missing or negative count reads as 0.
    public Dictionary<string, int> DefaultCounts { get; set; } = [];
    /// <summary>
    /// Built in Sections order, so two Defaults compare equal only when sections keep the same
    /// order.
    /// </summary>
    public TrackCounts Defaults =>
        new(Sections.Select(s => new KeyValuePair<string, int>(s.Key,
            DefaultCounts.TryGetValue(s.Key, out var count) && count >= 0 ? count : 0)));

    /// <summary>
    /// Summed as long so many long sections cannot overflow int. Example: 3 sections of 4 m and 1
    /// of 2 m gives 14.
    /// </summary>
    public long LengthOf(TrackCounts counts) =>
        Sections.Sum(section => (long)section.LengthM * counts.Of(section.Key));

    /// <summary>
    /// A zero total always fits; counts for keys not in Sections add no length.
    /// </summary>
    public bool Fits(TrackCounts counts) => LengthOf(counts) <= MaxLengthM;
}

public sealed class TrackSectionRule
{
    public string Key { get; set; } = "";
    public int LengthM { get; set; }
    public string? Product { get; set; }
}

// A track's section counts, keyed by section.
public sealed class TrackCounts : IEquatable<TrackCounts>
{
    public TrackCounts(IEnumerable<KeyValuePair<string, int>> counts) => Entries = counts.ToList();

    public IReadOnlyList<KeyValuePair<string, int>> Entries { get; }
    /// <summary>
    /// An unknown key reads as 0 count.
    /// </summary>
    public int Of(string key) => Entries.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
    /// <summary>
    /// Replaces the count of every entry matching the key, keeping order; an unknown key leaves the
    /// counts unchanged rather than adding one.
    /// </summary>
    public TrackCounts With(string key, int count) => new(Entries.Select(e =>
        string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) ? new KeyValuePair<string, int>(e.Key, count) : e));

    // The total number of sections.
    public int TotalSections => Entries.Sum(e => e.Value);

    /// <summary>
    /// Order-sensitive: the same counts listed in a different order are not equal.
    /// </summary>
    public bool Equals(TrackCounts? other)
        => other is not null && Entries.Count == other.Entries.Count
                             && Entries.Zip(other.Entries)
                                       .All(p => string.Equals(p.First.Key, p.Second.Key, StringComparison.OrdinalIgnoreCase)
                                                 && p.First.Value == p.Second.Value);
    public override bool Equals(object? obj) => Equals(obj as TrackCounts);
    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Keys are hashed ignoring case to agree with Equals, which compares keys that way.
        foreach (var (key, count) in Entries) { hash.Add(key, StringComparer.OrdinalIgnoreCase); hash.Add(count); }
        return hash.ToHashCode();
    }

    public static readonly TrackCounts Empty = new([]);
}
