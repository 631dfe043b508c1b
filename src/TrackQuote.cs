namespace PribeVio.Configurator;

/// <summary>
/// One part of the rail as the buyer sees it: the carriage, or a section with how many of it.
///
/// A part is <c>Count × LengthM</c> metres. Both are whole numbers.
/// Modelled here, in the code that quotes, rather than being left to whatever consumes it to
/// multiply: the sum of these parts must BE the length and the amount, and a number that has to be
/// re-derived in another language is a number that will eventually be wrong.
/// </summary>
public sealed record TrackPart(
    string Key,
    string Label,
    int LengthM,
    int Count,
    decimal? UnitAmount,
    LinePrice State,
    string ProductId,
    IReadOnlyList<string> PricedInCurrencies)
{
    /// <summary>What this part costs — its price for a section, how many sections it is — or <see langword="null"/> while it is unpriced.</summary>
    public decimal? Amount => State == LinePrice.Priced && UnitAmount is { } unit ? unit * Count : null;

    /// <summary>Whether this part has a price.</summary>
    public bool IsPriced => State == LinePrice.Priced;
}

/// <summary>
/// The rail the external-axis step quotes the buyer: its carriage, its sections, the texts for its
/// composition and subtotal, and the longest rail allowed.
/// </summary>
public sealed record TrackQuote(
    int MaxLengthM,
    TrackPart Carriage,
    IReadOnlyList<TrackPart> Sections,
    string Composition,
    string Subtotal)
{
    /// <summary>
    /// Total rail length in metres, summed over every section's LengthM × Count; the carriage adds
    /// nothing. Two sections of 3 m and one of 2 m make 8 m.
    /// </summary>
    public int LengthM => Sections.Sum(s => s.LengthM * s.Count);

    public int SectionCount => Sections.Sum(s => s.Count);

    /// <summary>
    /// True when no section has a count above zero, even if Sections itself holds entries with a
    /// count of zero.
    /// </summary>
    public bool HasNoSections => SectionCount == 0;

    /// <summary>
    /// Only equality counts: a rail longer than MaxLengthM is not AtMax.
    /// </summary>
    public bool AtMax => LengthM == MaxLengthM;

    /// <summary>Carriage first, then the sections in order.</summary>
    public IEnumerable<TrackPart> Parts => Sections.Prepend(Carriage);
}
