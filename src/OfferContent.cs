using YamlDotNet.Serialization;

namespace PribeVio.Configurator;

/// <summary>One fixed hardware line of a step.</summary>
public sealed class OfferFixedLine
{
    public string Sku { get; set; } = "";
    public string Name { get; set; } = "";
    public string CartLabel { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>Product image; when empty, the step's image is used.</summary>
    public string Image { get; set; } = "";
}

/// <summary>The monitor step's device — the kiosk and the controller.</summary>
public sealed class OfferDevice
{
    public string Sku { get; set; } = "";
    public string KioskName { get; set; } = "";
    public string KioskCartLabel { get; set; } = "";
    public string ControllerName { get; set; } = "";
    public string ControllerCartLabel { get; set; } = "";
    public string Description { get; set; } = "";
    public string Image { get; set; } = "";
}

/// <summary>One step of the mode's flow, in the order authored.</summary>
public sealed class OfferStep
{
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public string Image { get; set; } = "";
    /// <summary>Alt text for <see cref="Image"/>.</summary>
    public string ImageAlt { get; set; } = "";
    public string ImageDimension { get; set; } = "";
    /// <summary>The step image per choice value.</summary>
    public List<OfferImageVariant> ImageVariants { get; set; } = new();
    public List<OfferFixedLine> Lines { get; set; } = new();
    public List<OfferGroup> Groups { get; set; } = new();
    public string Note { get; set; } = "";
}

/// <summary>A choice value's own image and alt text.</summary>
public sealed class OfferImageVariant
{
    /// <summary>The choice value this picture belongs to.</summary>
    public string Value { get; set; } = "";
    public string Image { get; set; } = "";
    public string ImageAlt { get; set; } = "";
}

/// <summary>
/// One license choice, declared in config.
/// </summary>
public sealed class LicenseOption
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>Empty for the None option.</summary>
    public string Sku { get; set; } = "";
    public string PricePeriod { get; set; } = "";
    public string Sub { get; set; } = "";
    public string CartLabel { get; set; } = "";
    public string BilledSku { get; set; } = "";
    public string BilledNote { get; set; } = "";
    public int BilledMonths { get; set; }
    public string InstallmentSku { get; set; } = "";
    public int Installments { get; set; }
    public string InstallmentNote { get; set; } = "";
    /// <summary>A one-time charge; such an option is not recurring.</summary>
    public bool OneTime { get; set; }
    public List<string> Includes { get; set; } = new();

    /// <summary>
    /// An empty SKU is the only marker of the None option, so an option meant to be free must leave
    /// Sku empty rather than use a placeholder.
    /// </summary>
    public bool None => Sku.Length == 0;
    /// <summary>
    /// Only paid options that are not one-time count as recurring; None is neither.
    /// </summary>
    public bool Recurring => !None && !OneTime;
}

public sealed class OfferHeading
{
    public string TitleBefore { get; init; } = "";
    public string TitleHighlight { get; init; } = "";
    public string Intro { get; init; } = "";
    public string PriceNote { get; init; } = "";
}

public sealed class OfferBreadcrumb
{
    public string Label { get; init; } = "";
    public IReadOnlyList<string> Steps { get; init; } = Array.Empty<string>();
}

public sealed class LicenseChoiceContent
{
    public string Title { get; init; } = "";
    public string SwitchLabel { get; init; } = "";
    /// <summary>The options, declared once in config.</summary>
    public IReadOnlyList<LicenseOption> Options { get; init; } = Array.Empty<LicenseOption>();
    /// <summary>
    /// Paid excludes only the None option; one-time options are still included.
    /// </summary>
    public IEnumerable<LicenseOption> Paid => Options.Where(o => !o.None);
    /// <summary>
    /// Keys are compared with exact, case-sensitive equality, and the first matching option wins if
    /// a key repeats.
    /// </summary>
    public LicenseOption Option(string key) =>
        Options.FirstOrDefault(o => o.Key == key)
        ?? throw new InvalidOperationException($"offer.license has no option '{key}'");
}

public sealed class OfferCartContent
{
    public string Title { get; init; } = "";
    public string TotalLabel { get; init; } = "";
    public string ViewingNote { get; init; } = "";
    public string LicenseLabel { get; init; } = "";
    public string NoLicenseNote { get; init; } = "";
    public string TrialNote { get; init; } = "";
}

/// <summary>
/// The mode offer page's content, read from its config file.
/// </summary>
public sealed class OfferContent
{
    public OfferHeading Heading { get; init; } = new();
    public OfferBreadcrumb Breadcrumb { get; init; } = new();
    public IReadOnlyList<OfferStep> Steps { get; init; } = Array.Empty<OfferStep>();
    public OfferDevice Device { get; init; } = new();
    public LicenseChoiceContent License { get; init; } = new();
    public OfferCartContent Cart { get; init; } = new();
    public string CtaLabel { get; init; } = "";

    /// <summary>A step by its key; a config without it fails here, by key.</summary>
    public OfferStep Step(string key) => Steps.FirstOrDefault(s => s.Key == key)
        ?? throw new InvalidOperationException($"offer.steps has no '{key}' ({string.Join(", ", Steps.Select(s => s.Key))})");

    /// <summary>The group picking along <paramref name="dimension"/>,
    /// in whichever step declares it.</summary>
    public OfferGroup Group(string dimension) =>
        Steps.SelectMany(s => s.Groups).FirstOrDefault(g => g.Dimension == dimension)
        ?? throw new InvalidOperationException($"offer: no step declares the '{dimension}' dimension");

    /// <summary>Every line that carries a price — step lines plus the options with a SKU and, on
    /// the monitor step, the device, in step order. A line without an image takes its step's.</summary>
    public IEnumerable<OfferFixedLine> PricedLines()
    {
        // Steps are walked in their authored order, and within a step lines come before group
        // options and the device, so the cart lists prices in that same order.
        foreach (var step in Steps)
        {
            // Lines that have their own image are returned as they are; the rest get a new copy
            // carrying the step image, so the config objects are never changed.
            foreach (var l in step.Lines)
                yield return l.Image.Length > 0 ? l : Picture(l, step.Image);
            // Group options without a SKU are skipped, so free or None choices never appear as
            // priced lines.
            foreach (var o in step.Groups.SelectMany(g => g.Options).Where(o => o.Sku.Length > 0))
                yield return new OfferFixedLine { Sku = o.Sku, Name = o.Name, CartLabel = o.CartLabel,
                    Description = o.Description, Image = o.Image.Length > 0 ? o.Image : step.Image };
            // The device is added only after the step whose key is exactly "monitor". If no step
            // has that key, the device is never priced, and if several do, it is yielded once for
            // each.
            if (step.Key == "monitor")
                yield return new OfferFixedLine { Sku = Device.Sku, Name = Device.KioskName,
                    CartLabel = Device.KioskCartLabel, Description = Device.Description,
                    Image = Device.Image.Length > 0 ? Device.Image : step.Image };
        }
    }

    /// <summary>
    /// Copies every field except Image, so a new field added to OfferFixedLine must also be added
    /// here or it is lost on lines that use the step image.
    /// </summary>
    private static OfferFixedLine Picture(OfferFixedLine l, string image) => new()
    { Sku = l.Sku, Name = l.Name, CartLabel = l.CartLabel, Description = l.Description, Image = image };
}

/// <summary>
/// Maps the page's config into <see cref="OfferContent"/>, then runs <see cref="VisionRules"/>.
/// Anything required that is missing fails HERE, by key.
/// </summary>
public static class OfferContentReader
{
    public static OfferContent Read(IContentPage content, string page)
    {
        // Steps, device and licence options are required and throw with the page name. Text keys
        // throw from the content page instead, while a missing breadcrumb list becomes empty.
        var steps = content.Section<List<OfferStep>>("offer.steps")
            ?? throw new InvalidOperationException($"{page}: offer.steps is required");
        var offer = new OfferContent
        {
            Heading = new OfferHeading
            {
                TitleBefore = content.Text("offer.title_before"),
                TitleHighlight = content.Text("offer.title_highlight"),
                Intro = content.Text("offer.intro"),
                PriceNote = content.Text("offer.price_note"),
            },
            Breadcrumb = new OfferBreadcrumb
            {
                Label = content.Text("offer.breadcrumb.label"),
                Steps = content.List("offer.breadcrumb.steps"),
            },
            Steps = steps,
            Device = content.Section<OfferDevice>("offer.device")
                ?? throw new InvalidOperationException($"{page}: offer.device is required"),
            License = new LicenseChoiceContent
            {
                Title = content.Text("offer.license.title"),
                SwitchLabel = content.Text("offer.license.switch_label"),
                Options = content.Section<List<LicenseOption>>("offer.license.options")
                    ?? throw new InvalidOperationException($"{page}: offer.license.options is required"),
            },
            Cart = new OfferCartContent
            {
                Title = content.Text("offer.cart.title"),
                TotalLabel = content.Text("offer.cart.total_label"),
                ViewingNote = content.Text("offer.cart.viewing_note"),
                LicenseLabel = content.Text("offer.cart.license_label"),
                NoLicenseNote = content.Text("offer.cart.no_license_note"),
                TrialNote = content.Text("offer.cart.trial_note"),
            },
            CtaLabel = content.Text("offer.cta_label"),
        };
        // Validation runs after the whole offer is built, so the rules can check across steps,
        // device and licence together.
        VisionRules.Validate(offer);
        return offer;
    }
}
