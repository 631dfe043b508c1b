namespace PribeVio.Configurator;

// Everything resolvers decide from that isn't in the catalog: the MIG models by
// frame and letter, and the TIG models by frame.
public sealed class ResolverSet
{
    public MigResolverDefinition Mig { get; set; } = new();
    public TigResolverDefinition Tig { get; set; } = new();
}

public sealed class MigResolverDefinition
{
    /// <summary>
    /// The frames ModelsForLetter keeps; entries on other frames are still found by Offers and
    /// Resolve.
    /// </summary>
    public List<int> Frames { get; set; } = [];
    public MigDefaults Default { get; set; } = new();
    public List<MigModel> Models { get; set; } = [];

    public string DutyFeature { get; set; } = "";

    // Whether an entry exists for the (frame, letter) cell.
    public bool Offers(int frame, string letter)
        => Models.Any(m => m.Frame == frame
            && string.Equals(m.Letter, letter, StringComparison.OrdinalIgnoreCase));

    // Series the buyer can select, read from the loaded entries rather than a
    // literal: distinct, non-empty, in document order.
    public IReadOnlyList<string> Series
        => Models.Select(m => m.Series)
                 .Where(s => s is { Length: > 0 })
                 .Distinct(StringComparer.OrdinalIgnoreCase)
                 .ToList();

    // The entry for a (frame, letter) pair: the requested series first, then the
    // default series, then the first entry. No pair → null.
    public MigModel? Resolve(int frame, string letter, string series)
    {
        // All series offered for the pair; Frames is not checked here, unlike ModelsForLetter.
        var pairs = Models.Where(m => m.Frame == frame
            && string.Equals(m.Letter, letter, StringComparison.OrdinalIgnoreCase)).ToList();
        if (pairs.Count == 0)
            return null;
        // Series match ignores case; if neither the requested nor Default.Series exists, pairs[0]
        // is the first matching entry in document order.
        return pairs.FirstOrDefault(m => string.Equals(m.Series, series, StringComparison.OrdinalIgnoreCase))
            ?? pairs.FirstOrDefault(m => string.Equals(m.Series, Default.Series, StringComparison.OrdinalIgnoreCase))
            ?? pairs[0];
    }

    // Entries of one letter on the declared frames.
    public IReadOnlyList<MigModel> ModelsForLetter(string letter)
        => Models.Where(m => Frames.Contains(m.Frame)
            && string.Equals(m.Letter, letter, StringComparison.OrdinalIgnoreCase)).ToList();
}

public sealed class MigDefaults
{
    public int Frame { get; set; } = 400;
    public string Series { get; set; } = "";
    public bool Pulse { get; set; } = true;
    public bool Aluminium { get; set; }
}

public sealed class MigModel
{
    public int Frame { get; set; }
    public string Letter { get; set; } = "";
    public string Series { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Product { get; set; }
}

public sealed class TigResolverDefinition
{
    public List<int> Frames { get; set; } = [];
    public int DefaultFrame { get; set; }
    public List<TigModel> Models { get; set; } = [];
    /// <summary>
    /// First entry with that frame, or null when none matches.
    /// </summary>
    public TigModel? Model(int frame) => Models.FirstOrDefault(m => m.Frame == frame);
}

public sealed class TigModel
{
    public int Frame { get; set; }
    public string? Product { get; set; }
    public string Name { get; set; } = "";
}
