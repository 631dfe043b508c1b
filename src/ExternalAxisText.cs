using System.Globalization;

namespace PribeVio.Configurator;

/// <summary>
/// What the external-axis step says, on every surface that says it.
///
/// Plain data: a surface sends a copy to the browser as JSON, so its properties are settable.
/// </summary>
public sealed class ExternalAxisCopy
{
    /// <summary>
    /// Every text defaults to empty, so a surface whose copy lacks a key receives an empty string,
    /// never null.
    /// </summary>
    public string RotaryTitle { get; set; } = "";

    public Dictionary<string, RotaryVariantCopy> RotaryVariants { get; set; } = new();

    public string LengthTitle { get; set; } = "";

    public string SectionLabel { get; set; } = "";

    public string PerSection { get; set; } = "";

    public string CarriageLabel { get; set; } = "";

    public string CarriageFixed { get; set; } = "";

    public string LengthOfMax { get; set; } = "";

    public string AtMax { get; set; } = "";

    public string WouldExceed { get; set; } = "";

    public string LastSection { get; set; } = "";

    public string Subtotal { get; set; } = "";

    public string SubtotalEmpty { get; set; } = "";

    public string EmptyNotice { get; set; } = "";

    public string EmptyFix { get; set; } = "";

    public string OverCapNotice { get; set; } = "";

    public string CompositionCarriage { get; set; } = "";

    public string CompositionEmpty { get; set; } = "";

    public string OtherCurrencyNote { get; set; } = "";

    /// <summary>The copy for a rotary variant, or a fresh empty one when there is none for it — never a shared object, so a caller that mutates it changes nothing for the next request.</summary>
    public RotaryVariantCopy RotaryVariant(string key) =>
        RotaryVariants.TryGetValue(key, out var variant) ? variant : new();
}

/// <summary>
/// Copy for one rotary variant: its display name and its parameter texts keyed by parameter.
/// </summary>
public sealed class RotaryVariantCopy
{
    public string Name { get; set; } = "";

    public Dictionary<string, string> Parameters { get; set; } = new();

    /// <summary>Its parameter texts for the given keys, in the order given — missing and empty entries dropped.</summary>
    public IReadOnlyList<string> ParametersFor(IEnumerable<string> keys) =>
        keys.Select(k => Parameters.TryGetValue(k, out var t) ? t : "").Where(t => t.Length > 0).ToList();
}

/// <summary>
/// Turns the external-axis state into buyer-facing sentences; the format strings come from the
/// copy, the numbers are formatted invariantly.
/// </summary>
public static class ExternalAxisText
{
    /// <summary>The rail's line on the summary card.</summary>
    public static string RailPick(StationLine? line, StepCopy copy) => line switch
    {
        null => copy.RailPickNone,
        {Track: null} => copy.RailPickRotary,
        {Track.HasNoSections: true} => copy.RailPickTrackEmpty,
        _ => string.Format(CultureInfo.InvariantCulture, copy.RailPickTrack, line.Track!.LengthM),
    };

    /// <summary>The cobot and the reach the buyer picked, as the axis card's intro; null while either is not picked or there is no text for it.</summary>
    public static string? YourCobot(StationLine? cobot, StepCopy copy, ExternalAxisDefinition axis)
    {
        // Any one of these missing yields null rather than an intro with blanks in it.
        if (cobot?.Product is null || copy.YourCobot.Length == 0 || axis.CobotReachFeature.Length == 0)
            return null;

        // The reach spec is matched by key without regard to case; when the cobot has no such
        // spec, no intro is shown.
        var reach = cobot.Specs.FirstOrDefault(s => string.Equals(s.Key, axis.CobotReachFeature, StringComparison.OrdinalIgnoreCase));
        return reach is null ? null : string.Format(CultureInfo.InvariantCulture, copy.YourCobot, cobot.Title, reach.Display);
    }

    /// <summary>
    /// The notice that this axis is not offered <i>to be paid</i> in the buyer's currency.
    ///
    /// Shown for the axis line when none of the currencies it is priced in is offered; null otherwise,
    /// and null when there is no text for it.
    /// </summary>
    public static string? OtherCurrencyNote(StationLine line, CurrencyOffer offer, ExternalAxisCopy copy) =>
        line.StepKey == "axis" && copy.OtherCurrencyNote.Length > 0 && !line.PricedInCurrencies.Any(offer.Offers)
            ? copy.OtherCurrencyNote
            : null;
}
