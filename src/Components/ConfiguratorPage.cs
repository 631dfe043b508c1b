/*
 * Renders the configurator from the request's query string alone. Each parameter set loads the
 * language's structure, copy, catalogue and vision offer, parses the selection from the query, and
 * prices the vision quote and then the station quote from them. The render draws a step rail and a
 * currency switch whose links are the same selection with one value changed. It then draws the
 * current step's heading and intro, one step component chosen by the step, and a link to the next
 * step. The selection and quote fields hold real values only after OnParametersSet has run.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PribeVio.Configurator.Catalog;

namespace PribeVio.Configurator.Components;

/// <summary>
/// The configurator at <c>/try</c> (English) and <c>/{language}/try</c>: the step rail, the
/// currency switch, the current step's heading and component, and the link to the next step.
/// Server-rendered: the whole state is the query string, and every choice is a plain link.
/// </summary>
[Route("/try")]
[Route("/{Language}/try")]
public class ConfiguratorPage : ComponentBase
{
    private const string DefaultLanguage = "en";

    /// <summary>
    /// Null on the /try route, which the page reads as English.
    /// </summary>
    [Parameter] public string? Language { get; set; }

    /// <summary>
    /// Cascaded by server rendering; its request query carries the whole selection.
    /// </summary>
    [CascadingParameter] public HttpContext HttpContext { get; set; } = default!;

    [Inject] private IConfiguratorSource Source { get; set; } = default!;
    [Inject] private StationBuilder Builder { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private string _language = DefaultLanguage;
    private string _path = "/try";
    private ConfiguratorStructure _structure = new();
    private ConfiguratorContent _copy = new();
    private PublishedCatalog _catalog = PublishedCatalog.Empty;
    private OfferContent _offer = new();
    private StationSelection _selection = default!;
    private VisionQuote _vision = new();
    private StationQuote _quote = default!;

    protected override void OnParametersSet()
    {
        _language = Language ?? DefaultLanguage;
        // The path keeps the route form the request came by, so every generated link stays on /try
        // or on /{language}/try.
        _path = Language is null ? "/try" : $"/{Language}/try";
        _structure = Source.Structure;
        _copy = Source.Content(_language);
        _catalog = Source.Catalog(_language);
        _offer = Source.VisionOffer(_language);
        // Parsing needs the structure and language set above, and every later step needs the
        // parsed selection, so this order must hold.
        _selection = StationSelection.Parse(HttpContext.Request.Query, _structure, _language);
        _vision = VisionQuote.Build(_offer, _selection, Source.VisionPrices, _structure);
        // The station quote comes last because it takes the vision quote and the catalogue built
        // above.
        _quote = Builder.Build(_selection, _structure, _copy, _catalog, _vision);
    }

    private string StepKey => StationSelection.StepName(_selection.Step);

    /// <summary>
    /// True when the cobot line is not supplied, which is how a buyer's own cobot (cobot=own) is
    /// priced. A quote with no cobot line yields null here, which reads as false.
    /// </summary>
    private bool BuyerSuppliesRobot => _quote.Line("cobot")?.PriceState == LinePrice.NotSupplied;

    /// <summary>
    /// The absolute URL of the current selection, handed to steps as the share link and the
    /// configuration link.
    /// </summary>
    private string ShareUrl => Navigation.ToAbsoluteUri(_selection.ToUrl(_path)).ToString();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var stepCopy = _copy.StepCopyFor(StepKey);
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "data-step", StepKey);

        builder.OpenElement(2, "nav");
        builder.AddAttribute(3, "data-rail", "1");
        // Rail entries follow the enum's declared order, one link per step. Each link keeps every
        // other choice and changes only the step.
        foreach (var step in Enum.GetValues<ConfiguratorStep>())
        {
            var key = StationSelection.StepName(step);
            // The axis entry's pick text comes from ExternalAxisText with the axis copy. Other
            // steps show the chosen line's title, and a step with no line shows no pick.
            var pick = step == ConfiguratorStep.Axis
                ? ExternalAxisText.RailPick(_quote.Line(key), _copy.StepCopyFor(key))
                : _quote.Line(key)?.Title;
            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "data-rail-step", key);
            builder.AddAttribute(6, "href", _selection.WithStep(step).ToUrl(_path));
            // A null attribute value is left out of the markup, so only the current step carries
            // aria-current.
            builder.AddAttribute(7, "aria-current", step == _selection.Step ? "step" : null);
            builder.AddContent(8, _copy.StepCopyFor(key).RailLabel);
            if (!string.IsNullOrEmpty(pick))
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "data-rail-pick", key);
                builder.AddContent(11, pick);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(12, "nav");
        builder.AddAttribute(13, "data-currencies", "1");
        // Only the currencies the structure offers for this language get a link.
        foreach (var currency in _structure.CurrencyFor(_language).Offered)
        {
            builder.OpenElement(14, "a");
            builder.AddAttribute(15, "data-currency", currency);
            // The with-copy swaps only the currency, so switching currency keeps every other
            // choice and the current step.
            builder.AddAttribute(16, "href", (_selection with { Currency = currency }).ToUrl(_path));
            builder.AddAttribute(17, "aria-current", currency == _selection.Currency ? "true" : null);
            builder.AddContent(18, currency);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(19, "h1");
        builder.AddContent(20, stepCopy.HeadingBefore + " ");
        builder.OpenElement(21, "span");
        builder.AddContent(22, stepCopy.HeadingHighlight);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(23, "p");
        // CopyMarkup turns the intro into HTML, and MarkupString inserts that HTML unescaped.
        builder.AddContent(24, new MarkupString(CopyMarkup.ToHtml(stepCopy.Intro)));
        builder.CloseElement();

        // Axis and Review have their own components, while Camera, Cobot and Machine share
        // ChoiceStep keyed by the step name. Review is the only step not handed the catalogue.
        switch (_selection.Step)
        {
            case ConfiguratorStep.Axis:
                builder.OpenComponent<AxisStep>(25);
                builder.AddComponentParameter(26, "Quote", _quote);
                builder.AddComponentParameter(27, "BuyerSuppliesRobot", BuyerSuppliesRobot);
                // Common adds parameters to the component opened just above, so it must run before
                // CloseComponent.
                Common(builder, catalog: true);
                builder.CloseComponent();
                break;
            case ConfiguratorStep.Review:
                builder.OpenComponent<ReviewStep>(28);
                builder.AddComponentParameter(29, "Quote", _quote);
                builder.AddComponentParameter(30, "Vision", _vision);
                builder.AddComponentParameter(31, "BuyerSuppliesRobot", BuyerSuppliesRobot);
                builder.AddComponentParameter(32, "ShareUrl", ShareUrl);
                Common(builder, catalog: false);
                builder.CloseComponent();
                break;
            default:
                builder.OpenComponent<ChoiceStep>(33);
                builder.AddComponentParameter(34, "StepKey", StepKey);
                builder.AddComponentParameter(35, "Line", _quote.Line(StepKey));
                builder.AddComponentParameter(36, "Quote", _quote);
                builder.AddComponentParameter(37, "UntranslatedIn", _quote.ValuesFallbackLanguage);
                builder.AddComponentParameter(38, "ConfigurationUrl", ShareUrl);
                builder.AddComponentParameter(39, "BuyerSuppliesRobot", BuyerSuppliesRobot);
                // Photo and Addon are method groups converted to render fragments for ChoiceStep
                // to render.
                builder.AddComponentParameter(40, "Photo", (RenderFragment<ProductPhoto>)Photo);
                builder.AddComponentParameter(41, "Addon", (RenderFragment)Addon);
                Common(builder, catalog: true);
                builder.CloseComponent();
                break;
        }

        // Review is the last enum value, so leaving it out keeps Step + 1 inside the enum.
        if (_selection.Step != ConfiguratorStep.Review)
        {
            builder.OpenElement(42, "a");
            builder.AddAttribute(43, "data-next", "1");
            builder.AddAttribute(44, "href", _selection.WithStep(_selection.Step + 1).ToUrl(_path));
            builder.AddContent(45, stepCopy.NextLabel);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>The parameters every step component declares.</summary>
    private void Common(RenderTreeBuilder builder, bool catalog)
    {
        // Sequence numbers 50 to 55 lie above every number used where this is called, so these
        // frames never share a sequence with the caller's.
        builder.AddComponentParameter(50, "Selection", _selection);
        builder.AddComponentParameter(51, "Path", _path);
        builder.AddComponentParameter(52, "Structure", _structure);
        builder.AddComponentParameter(53, "Copy", _copy);
        builder.AddComponentParameter(54, "Language", _language);
        if (catalog) builder.AddComponentParameter(55, "Catalog", _catalog);
    }

    /// <summary>
    /// Runs in its own builder, so its sequence numbers restart at zero.
    /// </summary>
    private static RenderFragment Photo(ProductPhoto photo) => builder =>
    {
        // A photo without an image path renders nothing.
        if (string.IsNullOrEmpty(photo.ImagePath)) return;
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "src", photo.ImagePath);
        builder.AddAttribute(2, "alt", photo.Alt);
        builder.AddAttribute(3, "class", photo.SizeClass);
        builder.CloseElement();
    };

    /// <summary>The recurring choice on the add-on step: the vision licence, then the offer's terms.</summary>
    private void Addon(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "data-addon", "1");
        builder.OpenElement(2, "h3");
        builder.AddContent(3, _offer.License.Title);
        builder.CloseElement();
        foreach (var option in _offer.License.Options)
        {
            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "data-license", option.Key);
            // Each licence link keeps the selection and sets only its licence; the current licence
            // is marked pressed and every other one not pressed.
            builder.AddAttribute(6, "href", (_selection with { License = option.Key }).ToUrl(_path));
            builder.AddAttribute(7, "aria-pressed", option.Key == _selection.License ? "true" : "false");
            builder.AddContent(8, option.Name);
            builder.OpenElement(9, "span");
            builder.AddContent(10, option.Sub);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<RecurringTag>(11);
        // Passes RecurringOffered rather than Recurring, so the terms can show even when the
        // chosen licence carries no recurring charge.
        builder.AddComponentParameter(12, "Recurring", _quote.RecurringOffered);
        builder.AddComponentParameter(13, "Copy", _copy);
        builder.AddComponentParameter(14, "Language", _language);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
