using PribeVio.Configurator.Catalog;

namespace PribeVio.Configurator;

/// <summary>
/// A line on the station, ready to show: what it is, who makes it, what it does,
/// the facts that decide how you ordered it, and what it costs here.
/// </summary>
public sealed record StationLine(
    string StepKey,
    string OptionKey,
    string Kind,
    string Title,
    string Subtitle,
    string? Lead,
    decimal? Amount,
    LinePrice PriceState,
    CatalogProduct Product,
    IReadOnlyList<SpecRow> Specs,
    CatalogDescription? Description = null,
    MachineResolution? Resolution = null,
    string FreeTextValue = "")
{
    public IReadOnlyList<CompanionSpec> Companions { get; init; } = Array.Empty<CompanionSpec>();
    public string? PriceProductId { get; init; }
    public IReadOnlyList<VisionLine> Components { get; init; } = Array.Empty<VisionLine>();
    public string ProductHeading { get; init; } = "";
    public string ProductModelCode { get; init; } = "";
    public LeadTimeRange? LeadTime { get; init; }
    public IReadOnlyList<string> PricedInCurrencies { get; init; } = Array.Empty<string>();
    public string? ImagePath { get; init; }
    public bool HasImageSlot { get; init; }
    public string? HeroImagePath { get; init; }
    public bool MissingRequiredFreeText { get; init; }
    /// <summary>
    /// A line counts as unpriced while its price is awaited or missing in this currency; a line not
    /// supplied, at no charge or quoted per project is not a missing price.
    /// </summary>
    public bool IsUnpriced => PriceState is LinePrice.AwaitingPrice or LinePrice.NotPricedInThisCurrency;
    public IReadOnlyList<SpecRow> Identity { get; init; } = Array.Empty<SpecRow>();
    public bool IsTorch { get; init; }
    public TrackQuote? Track { get; init; }
    public IReadOnlyList<RotaryChoice> RotaryChoices { get; init; } = Array.Empty<RotaryChoice>();
    /// <summary>
    /// A torch whose price state is NotSupplied is not kept, even though IsTorch stays true.
    /// </summary>
    public bool IsTorchKept => IsTorch && PriceState != LinePrice.NotSupplied;
    public TorchLineDetail? TorchDetail { get; init; }
    /// <summary>
    /// The kind prefix appears only on torch lines with a non-empty kind, as in "Torch · Title";
    /// every other line shows the bare title.
    /// </summary>
    public string RoleAndName => TorchDetail is not null && !string.IsNullOrEmpty(Kind)
        ? $"{Kind} · {Title}"
        : Title;
    public string FlatTitle
    {
        get
        {
            // With no torch detail or an empty angle identity, the flat title falls back to
            // RoleAndName unchanged; otherwise the identity is appended after another separator.
            var v = TorchDetail?.AngleIdentity;
            return string.IsNullOrEmpty(v) ? RoleAndName : $"{RoleAndName} · {v}";
        }
    }
    public bool CarriesAFigure => PriceState == LinePrice.Priced;

    /// <summary>A price is being carried over for this line; the figure is not final.</summary>
    public bool IsPriceGap => PriceState == LinePrice.AwaitingPrice;

    /// <summary>
    /// The line has no figure in the chosen currency.
    /// </summary>
    public bool IsCurrencyGap => PriceState == LinePrice.NotPricedInThisCurrency;
}
