using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Configurator;

/// <summary>
/// Lines hold every quoted step; the gap and unknown-term views are derived from them on each read.
/// </summary>
public sealed record StationQuote(
    IReadOnlyList<StationLine> Lines,
    decimal Total,
    bool HasUnpriced,
    string Currency,
    bool CatalogEmpty,
    bool CopyIsFallback)
{
    public string? ValuesFallbackLanguage { get; init; }

    public RecurringOffer? Recurring { get; init; }

    public RecurringOffer? RecurringOffered { get; init; }

    public IEnumerable<StationLine> PriceGaps => Lines.Where(l => l.IsPriceGap);
    public bool HasPriceGap => Lines.Any(l => l.IsPriceGap);
    public IEnumerable<StationLine> CurrencyGaps => Lines.Where(l => l.IsCurrencyGap);

    /// <summary>
    /// True when no line carrying a figure is tied to a price product or a track.
    /// </summary>
    public bool NothingIsPriced => !Lines.Any(l =>
        l.CarriesAFigure && (l.PriceProductId is not null || l.Track is not null));

    /// <summary>
    /// The torch bullet offered alongside this station.
    /// </summary>
    public TorchBullet TorchBullet { get; init; }

    /// <summary>
    /// The offered track reset, or null when none was offered.
    /// </summary>
    public TrackReset? TrackReset { get; init; }

    /// <summary>
    /// Built fresh on every access, so callers should keep the list rather than re-read it in
    /// loops.
    /// </summary>
    public IReadOnlyList<UnknownTerm> UnknownTerms =>
        Lines.Where(l => l.IsUnpriced)
             .Select(l => new UnknownTerm(l.StepKey, l.Title))
             .ToList();

    public bool HasUnknownTerms => Lines.Any(l => l.IsUnpriced);

    /// <summary>
    /// The quote line for a step, or null when it has no quote yet.
    /// </summary>
    public StationLine? Line(string stepKey) =>
        Lines.FirstOrDefault(l => string.Equals(l.StepKey, stepKey, StringComparison.OrdinalIgnoreCase));
}
