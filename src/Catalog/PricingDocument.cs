using System.Globalization;
using System.Linq;

namespace PribeVio.Configurator.Catalog;

/// <summary>
/// The unified pricing artifact (<c>pricing.yaml</c>): one file for every
/// language, with description text deliberately absent.
/// </summary>
public sealed class PricingDocument
{
    public int Contract { get; init; }
    public string GeneratedAt { get; init; } = "";
    public string Digest { get; init; } = "";
    public string AsOf { get; init; } = "";

    /// <summary>Pricing is authored once per currency, independent of language.</summary>
    public List<string> Currencies { get; init; } = [];

    public List<PricingProduct> Products { get; init; } = [];
}

/// <summary>
/// Matched to a catalogue product by Id; the role is only a hint and gives no price rule.
/// </summary>
public sealed class PricingProduct
{
    public string Id { get; init; } = "";     // stable SKU
    public string Role { get; init; } = "";   // display hint, never a contract

    /// <summary>An absent block decodes to a <b>null</b> recurrence, never a failed document.</summary>
    public PublishedRecurrence? Recurrence { get; init; }

    /// <summary>The production range: a single figure has <c>Min == Max</c>, a band
    /// <c>Min &lt; Max</c>.</summary>
    public LeadTimeRange? LeadTimeDays { get; init; }

    /// <summary>Priced net of tax: currency code → published net figure.</summary>
    public Dictionary<string, PublishedPrice> Net { get; init; } = [];
}

/// <summary>
/// A product's payment contract: how the price is paid — <see cref="Per"/> — the billing period
/// — <see cref="BilledEveryMonths"/> — and the terms it offers.
/// </summary>
public sealed class PublishedRecurrence
{
    /// <summary>Payment period.</summary>
    public string Per { get; init; } = "";

    /// <summary>Billing period in months.</summary>
    public int BilledEveryMonths { get; init; }

    /// <summary>
    /// An empty list fails IsWellFormed.
    /// </summary>
    public List<PublishedTerm> Terms { get; init; } = [];

    /// <summary>True when a payment period is named, the billing period is positive and at least
    /// one term is offered.</summary>
    public bool IsWellFormed =>
        Per.Length > 0
        && BilledEveryMonths >= 1
        && Terms.Count > 0;

    /// <summary>
    /// Keys match regardless of case; a duplicated key returns the first entry.
    /// </summary>
    public PublishedTerm? Term(string key) =>
        Terms.FirstOrDefault(t => string.Equals(t.Key, key, StringComparison.OrdinalIgnoreCase));
}

/// <summary>A single published contract term: its key and net amount in each currency it is
/// offered in.</summary>
public sealed class PublishedTerm
{
    public string Key { get; init; } = "";
    public int Months { get; init; }
    public Dictionary<string, PublishedPrice> Net { get; init; } = [];

    /// <summary>
    /// Currency codes match regardless of case; null for a missing currency and also for an amount
    /// that does not parse.
    /// </summary>
    public decimal? NetIn(string currency)
    {
        foreach (var (code, price) in Net)
            if (string.Equals(code, currency, StringComparison.OrdinalIgnoreCase)) return price.Net;
        return null;
    }
}

/// <summary>A product's production range in days.</summary>
public sealed class LeadTimeRange
{
    public int Min { get; init; }
    public int Max { get; init; }

    /// <summary>
    /// Example: Min 5, Max 5 is well formed and not a range; Min 0 is never well formed.
    /// </summary>
    public bool IsWellFormed => Min > 0 && Max >= Min;

    /// <summary>A band rather than a single figure.</summary>
    public bool IsRange => Max > Min;
}

/// <summary>
/// One net figure and where it came from.
/// </summary>
public sealed class PublishedPrice
{
    /// <summary>A <b>string</b>, as the ERP publishes it — never re-serialized as a number.
    /// <see cref="Net"/> parses it.</summary>
    public string Amount { get; init; } = "";
    /// <summary>
    /// Compared regardless of case by IsConverted; any other value counts as authored.
    /// </summary>
    public string Origin { get; init; } = "";   // "authored" | "converted"

    /// <summary>Parsed numerically on demand; a string that does not parse reads as absent, never
    /// as zero.</summary>
    public decimal? Net =>
        decimal.TryParse(Amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var net) ? net : null;

    /// <summary>The figure parses.</summary>
    public bool IsAvailable => Net is not null;

    /// <summary>Only present when <see cref="Origin"/> is <c>converted</c>.</summary>
    public FxStamp? Fx { get; init; }

    /// <summary>
    /// Example: "Converted" and "converted" both count; an empty origin does not.
    /// </summary>
    public bool IsConverted => string.Equals(Origin, "converted", StringComparison.OrdinalIgnoreCase);
}

public sealed class FxStamp
{
    /// <summary>A <b>string</b>, as the ERP publishes it. <see cref="Value"/> parses it.</summary>
    public string Rate { get; init; } = "";

    /// <summary>The rate, parsed; <c>null</c> when it does not parse — absent, not zero.</summary>
    public decimal? Value => decimal.TryParse(Rate, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;

    /// <summary>The ERP's own name for the rate source.</summary>
    public string Table { get; init; } = "";

    public string Effective { get; init; } = "";
}
