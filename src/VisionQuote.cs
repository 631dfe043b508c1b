using System.Linq;

namespace PribeVio.Configurator;

/// <summary>
/// The priced bill a vision station has, built from the same <see cref="OfferContent"/> the panel
/// draws, with every line priced from the price list in the selection's currency.
/// </summary>
public sealed class VisionQuote
{
    /// <summary>The key the installation line is identified by.</summary>
    public const string InstallationKey = "installation";

    /// <summary>The key the licence line is identified by.</summary>
    public const string LicenseKey = "license";

    /// <summary>Every priced line, in the order a bill reads: camera, monitor, device, ai, licence, install.</summary>
    public IReadOnlyList<VisionLine> Lines { get; init; } = [];

    /// <summary>
    /// The currency every amount on this quote is priced in, taken from the selection.
    /// </summary>
    public string Currency { get; init; } = "PLN";

    /// the equipment lines — every line but the installation and the licence
    public System.Collections.Generic.IEnumerable<VisionLine> EquipmentLines =>
        Lines.Where(l => l.Key is not InstallationKey && l.Key is not LicenseKey);
    /// <summary>
    /// The sum of the equipment lines only; an unpriced installation adds nothing because its
    /// amount is zero.
    /// </summary>
    public int EquipmentTotal { get; init; }
    /// <summary>
    /// The total of every line but the licence line.
    /// </summary>
    public int TotalExcludingLicense { get; init; }
    /// <summary>
    /// Present only when the quote carries a one_time licence, since a recurring licence is never
    /// added as a line.
    /// </summary>
    public VisionLine? License => Lines.FirstOrDefault(l => l.Key is LicenseKey);
    /// <summary>
    /// The sum of every line, so an unmet site's installation contributes zero rather than its
    /// catalogue price.
    /// </summary>
    public int Total { get; init; }

    /// The price of the recurring licence, in the offer's currency:
    /// <c>null</c> when the quote names no recurring licence.
    public int? Monthly { get; init; }

    /// The recurring licence's invoice price over its billed months — <c>null</c> when the quote
    /// names no recurring licence.
    public int? Quarterly { get; init; }

    /// The <c>one_time</c> licence spread over its instalments, in the offer's currency —
    /// <c>null</c> when the quote names no such licence.
    public int? Installment { get; init; }

    /// whether the quoted station is adaptive, i.e. carries the AI module
    public bool Adaptive { get; init; }

    /// <summary>
    /// Builds the lines in bill order, then derives the totals from that same list so every figure
    /// agrees with the lines shown.
    /// </summary>
    public static VisionQuote Build(
        OfferContent offer, StationSelection selection, IVisionPriceList pricing, ConfiguratorStructure structure)
    {
        var basket = new VisionBasket(selection.Monitor, selection.Adaptive, selection.License);
        var currency = selection.Currency;
        var lines = new List<VisionLine>(6);
        // The camera step is read at its first line; the sku follows the chosen cell's length,
        // falling back to the step's default cell when the selection names none.
        Add("camera", offer.Step("camera").Lines[0].CartLabel,
            VisionRules.CameraSku(offer, (structure.Step("camera")?.Option(selection.Camera) ?? structure.Step("camera")?.Default)?.Length),
            CameraVariantLabel(offer, selection, structure));
        // A monitor value with no match throws here, so the selection must name a size the offer
        // lists.
        if (basket.HasMonitor) { var m = offer.Group("size").Options.First(o => o.Value == selection.Monitor); Add("monitor", m.CartLabel, m.Sku); }
        if (VisionRules.DeviceIsPresent(basket))
        {
            var device = offer.Device;
            // The device's label depends on adaptivity: an adaptive station with a monitor gets
            // the kiosk label, a non-adaptive one the controller label.
            Add("device", VisionRules.DeviceIsKiosk(basket) ? device.KioskCartLabel : device.ControllerCartLabel, device.Sku);
        }
        if (basket.Adaptive) { var a = offer.Group("ai").Options.First(o => o.Value == "neuron"); Add("ai", a.CartLabel, a.Sku); }
        // A licence is only considered on an adaptive station; a non-adaptive selection's licence
        // is ignored entirely.
        var licenseOption = basket.Adaptive ? offer.License.Option(selection.License) : null;
        if (licenseOption is { OneTime: true }) Add(LicenseKey, licenseOption.CartLabel, licenseOption.Sku);
        var install = offer.Step(InstallationKey).Lines[0];
        // When the site condition is not met the line is still listed, but unpriced with an amount
        // of zero.
        Add(InstallationKey, install.CartLabel, install.Sku, null, selection.Site is SiteCondition.Met);
        // A recurring licence is not a line of the bill; its figures are quoted beside the total.
        var recurring = licenseOption is { Recurring: true } ? licenseOption : null;
        var vision = new VisionQuote
        {
            Lines = lines,
            Total = lines.Sum(l => l.Amount),
            EquipmentTotal = lines.Where(l => l.Key is not (InstallationKey or LicenseKey)).Sum(l => l.Amount),
            TotalExcludingLicense = lines.Where(l => l.Key is not LicenseKey).Sum(l => l.Amount),
            Currency = currency,
            Adaptive = basket.Adaptive,
            Monthly = recurring is null ? null : Raw(recurring.Sku),
            Quarterly = recurring is null ? null : pricing.GetInvoiceRawPriceIn(recurring.Sku, recurring.BilledMonths, currency),
            Installment = licenseOption is not { OneTime: true } ? null
                : pricing.GetInstalmentRawPriceIn(licenseOption.Sku, licenseOption.Installments, currency),
        };
        return vision;

        // Every amount is looked up in the selection's currency, so all lines share one currency.
        int Raw(string sku) => pricing.GetRawPriceIn(sku, currency);

        // The amount is looked up only for priced lines, so an unmet installation never queries
        // the price list.
        void Add(string key, string label, string sku, string? sub = null, bool priced = true) =>
            lines.Add(new VisionLine(key, label, sub, sku, priced ? Raw(sku) : 0)
            {
                ProductId = pricing.GetProductId(sku),
                Priced = priced,
            });
    }

    /// The camera cell's optic + length as the offer labels them — the line's sub-label.
    private static string CameraVariantLabel(OfferContent offer, StationSelection selection, ConfiguratorStructure structure)
    {
        // Falls back to the step's default cell, and then to each group's first option, so a label
        // is always produced.
        var cell = structure.Step("camera")?.Option(selection.Camera) ?? structure.Step("camera")?.Default;
        var optics = offer.Group("view").Options.FirstOrDefault(o => o.Value == cell?.Optic) ?? offer.Group("view").Options[0];
        var enclosure = offer.Group("enclosure").Options.FirstOrDefault(o => o.Value == cell?.Length)
            ?? offer.Group("enclosure").Options[0];
        return $"{optics.CartLabel} · {enclosure.CartLabel}";
    }
}
