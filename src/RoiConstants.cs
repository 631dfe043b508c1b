namespace PribeVio.Configurator;

// ROI + AI micro-planning numbers.
public sealed class RoiConstants
{
    // Path seconds per point: operator-taught manual path vs boosted (AI /
    // simulation generated). The saving per point = their difference.
    public decimal LocalSecondsPerPoint { get; set; }
    public decimal BoostedSecondsPerPoint { get; set; }

    /// <summary>
    /// Fallbacks used when a quote gives no figure; IsWellFormed requires each to be at least 1.
    /// </summary>
    public int DefaultPoints { get; set; }
    public int DefaultWorkingDaysPerMonth { get; set; }
    public int DefaultPartsPerDay { get; set; }

    // Cell labour rate keyed by project Currency code (EUR, USD, PLN …). A currency
    // with no entry, or with a null value, has no cell rate. Case-insensitive.
    public Dictionary<string, decimal?> DefaultCellRatePerHour { get; set; } = new();

    /// <summary>
    /// Returns null both when no key matches and when the matching entry holds null, so callers
    /// cannot tell an unlisted currency from one listed without a rate.
    /// </summary>
    public decimal? CellRateFor(string? currency)
        => DefaultCellRatePerHour.FirstOrDefault(kv => string.Equals(kv.Key, currency, StringComparison.OrdinalIgnoreCase)).Value;

    // Local manual teaching must cost more per point than the boosted generation path,
    // otherwise the ROI saving is zero or negative.
    public bool IsWellFormed
        => LocalSecondsPerPoint > BoostedSecondsPerPoint
        && BoostedSecondsPerPoint >= 0m
        && DefaultPoints >= 1
        && DefaultWorkingDaysPerMonth >= 1
        && DefaultPartsPerDay >= 1;
}
