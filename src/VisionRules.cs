using System.Linq;

namespace PribeVio.Configurator;

/// <summary>
/// The vision configurator's rules, stated once and read by the panel and by the graph alike:
///
/// <list type="bullet">
///   <item><description>which skus a configuration is priced by (<see cref="Skus"/>, <see cref="Sku"/>,
///   <see cref="CameraSku"/>);</description></item>
///   <item><description>the visibility rules below, each a set of field/value clauses that must
///   all hold.</description></item>
/// </list>
/// </summary>
public static class VisionRules
{
    /// <summary>
    /// One visibility rule conjunct — every <paramref name="clauses"/> pair must hold.
    /// </summary>
    public static string When(params (string Field, string Value)[] clauses)
        => string.Join(";", clauses.Select(c => $"{c.Field}={c.Value}"));

    /// <summary>Every priced monitor size, comma-separated — matches any monitor.</summary>
    public static string AnyMonitor(OfferContent offer) => string.Join(",", MonitorSizes(offer));

    /// <summary>The values of the monitor sizes that carry a sku.</summary>
    public static IReadOnlyList<string> MonitorSizes(OfferContent offer)
        => offer.Group("size").Options.Where(o => o.Sku.Length > 0).Select(o => o.Value).ToList();

    /// <summary>The kiosk device's rule: adaptive, with a monitor.</summary>
    public static string KioskWhen(OfferContent offer) => When(("ai", "neuron"), ("size", AnyMonitor(offer)));

    /// <summary>The controller device's rule: not adaptive.</summary>
    public static string ControllerWhen() => When(("ai", "none"));

    /// <summary>The device is present unless the station is adaptive without a monitor.</summary>
    public static bool DeviceIsPresent(VisionBasket basket) => !basket.Adaptive || basket.HasMonitor;
    /// <summary>
    /// Only meaningful when the device is present; an adaptive station without a monitor has no
    /// device at all.
    /// </summary>
    public static bool DeviceIsKiosk(VisionBasket basket) => basket.Adaptive;

    /// <summary>The rule for what is shown only on an adaptive station.</summary>
    public static string AdaptiveWhen() => When(("ai", "neuron"));
    /// <summary>The rule for what is shown only on a viewing (non-adaptive) station.</summary>
    public static string ViewingWhen() => When(("ai", "none"));

    /// <summary>
    /// Every basket to price: for each monitor size, one adaptive basket per licence option and
    /// one non-adaptive basket without a licence.
    /// </summary>
    public static IReadOnlyList<VisionBasket> Baskets(OfferContent offer)
    {
        // Every size is included, the unpriced "No monitor" option too, so baskets without a
        // monitor are also priced.
        var sizes = offer.Group("size").Options.Select(o => o.Value).ToList();
        // With three licence options this gives four baskets per size: three adaptive and one
        // non-adaptive.
        var licences = offer.License.Options.Select(o => o.Key).ToList();
        return sizes.SelectMany(size => licences.Select(key => new VisionBasket(size, true, key))
            .Append(new VisionBasket(size, false, ""))).ToList();
    }

    /// <summary>The skus a basket is priced by.</summary>
    public static IReadOnlyList<string> Skus(OfferContent offer, VisionBasket basket)
    {
        // The skus mirror the lines Build adds, in the same order, so a basket's price matches the
        // quote's total.
        var skus = new List<string>(6)
        {
            Sku(offer, "camera"),
        };
        if (basket.HasMonitor) skus.Add(SizeSku(offer, basket.Size));
        if (DeviceIsPresent(basket)) skus.Add(offer.Device.Sku);
        if (basket.Adaptive) skus.Add(AiSku(offer));
        // Only the one_time licence is a priced sku; recurring and none add nothing to the basket.
        if (basket.Adaptive && offer.License.Option(basket.LicenseKey).OneTime) skus.Add(offer.License.Option(basket.LicenseKey).Sku);
        // Installation is always included here, even though a quote can carry it unpriced when the
        // site is not met.
        skus.Add(Sku(offer, "installation"));
        return skus;
    }

    /// <summary>The camera's sku for an enclosure option: its line-price sku when it has one, else the camera step's single line.</summary>
    public static string CameraSku(OfferContent offer, string enclosureValue)
    {
        var option = offer.Group("enclosure").Options.FirstOrDefault(o => o.Value == enclosureValue);
        // An empty line-price sku counts as absent, as does an enclosure value the offer does not
        // list.
        return option?.LinePriceSku is { Length: > 0 } sku ? sku : Sku(offer, "camera");
    }

    /// <summary>A monitor size's sku from the offer's monitor options.</summary>
    public static string SizeSku(OfferContent offer, string value)
        => offer.Group("size").Options.FirstOrDefault(o => o.Value == value)?.Sku
            ?? throw new InvalidOperationException($"offer: '{value}' is not a monitor size");

    /// <summary>
    /// The neuron's sku — whichever line the AI step offers as <c>neuron</c>.
    /// </summary>
    public static string AiSku(OfferContent offer)
        => offer.Group("ai").Options.FirstOrDefault(o => o.Value == "neuron")?.Sku
            ?? throw new InvalidOperationException("offer: the AI step offers no priced Rocket Neuron");

    /// <summary>
    /// The single priced line an offer's step carries. Loud when the offer does not hold the
    /// invariant, rather than vacant.
    /// </summary>
    public static string Sku(OfferContent offer, string stepKey)
    {
        // Zero or several lines would make the sku ambiguous, so both throw instead of picking
        // one.
        var lines = offer.Step(stepKey).Lines;
        if (lines.Count != 1) throw new InvalidOperationException(
            $"offer.steps['{stepKey}'] must carry exactly one priced line, not {lines.Count}");
        return lines[0].Sku;
    }

    /// <summary>
    /// The offer's own internal consistency:
    /// <list type="bullet">
    ///   <item><description>every configuration dimension but the licence is declared by some step;</description></item>
    ///   <item><description>every group offers a default and more than one choice;</description></item>
    ///   <item><description>the monitor group offers exactly one unpriced <c>No monitor</c> option,
    ///   and the device names its sku;</description></item>
    ///   <item><description>the licence offers three options: exactly one <c>one_time</c>, and
    ///   exactly one without a sku, keyed <c>none</c>, that is not <c>one_time</c>.</description></item>
    /// </list>
    /// </summary>
    public static void Validate(OfferContent offer)
    {
        // Collects the dimension of every group across all steps; the licence is excluded because
        // it has no step group.
        var declared = offer.Steps.SelectMany(s => s.Groups).Select(g => g.Dimension).ToList();
        foreach (var dimension in Dim.All.Where(d => d != "license"))
            if (!declared.Contains(dimension))
                throw new InvalidOperationException($"offer: no step declares the '{dimension}' dimension");

        foreach (var group in offer.Steps.SelectMany(s => s.Groups))
        {
            // Read only for its side effect, so a group lacking a default fails validation here.
            _ = group.Default;
            if (group.Options.Count < 2)
                throw new InvalidOperationException(
                    $"offer: group '{group.Dimension}' offers no choice");
        }

        // The single unpriced size is what HasMonitor treats as no monitor, so there must be
        // exactly one.
        if (offer.Group("size").Options.Count(o => o.Sku.Length == 0) != 1)
            throw new InvalidOperationException(
                "offer: the monitor step must offer exactly one unpriced option — 'No monitor'");
        if (offer.Device.Sku.Length == 0)
            throw new InvalidOperationException("offer.device must name the sku it is priced by");
        if (offer.License.Options.Count != 3)
            throw new InvalidOperationException(
                $"offer.license offers one licence in two forms plus the choice of none, not {offer.License.Options.Count}");
        // Build and Skus add the one_time option as a priced line, so exactly one must exist.
        if (offer.License.Options.Count(o => o.OneTime) != 1)
            throw new InvalidOperationException(
                "offer.license: exactly one option is `one_time` — the one the total contains");
        var none = offer.License.Options.Where(o => o.None).ToList();
        // The no-licence choice must be keyed "none", so a selection can name it by that key.
        if (none.Count != 1 || none[0].Key != "none")
            throw new InvalidOperationException(
                "offer.license: exactly one option carries no sku and it is keyed 'none' — the choice of no licence");
        if (none[0].OneTime)
            throw new InvalidOperationException("offer.license: the choice of no licence cannot be one_time");
    }
}
