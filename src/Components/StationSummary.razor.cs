/*
 * Renders the quote summary as an aside: a title, one row per quote line with its label, markers
 * and a PriceTag, then the StationTotal. An optional recurring offer and an optional share link
 * follow. Boxed switches only the CSS classes of the wrapper, header, title and body between a
 * sticky card and an inline band; the content is identical. Lines are marked as defaulted when
 * Chosen is given and their step key is camera, cobot or machine but not in Chosen. Track lines in
 * an unpriced state with a positive amount are shown as a "from" price.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PribeVio.Configurator.Components;

/// <summary>
/// The "Your quote" column: each line with its price (<see cref="PriceTag"/>), the total
/// (<see cref="StationTotal"/>), the recurring offer when the quote carries one and the shareable
/// link when there is one. <see cref="Boxed"/> renders the sticky card; otherwise an inline band
/// with an accent rule.
/// </summary>
public class StationSummary : ComponentBase
{
    /// <summary>
    /// Quote is dereferenced for Lines, Currency and Recurring without a null check, so it must be
    /// set before rendering.
    /// </summary>
    [Parameter, EditorRequired] public StationQuote Quote { get; set; } = default!;
    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();
    [Parameter, EditorRequired] public string Language { get; set; } = "";

    // The steps the buyer actually chose; camera, cobot and machine lines not in it are marked as
    // defaulted. null marks nothing.
    [Parameter] public IReadOnlySet<string>? Chosen { get; set; }

    [Parameter] public string? ShareUrl { get; set; }

    /// <summary>True for the sticky card; false for the inline band.</summary>
    [Parameter] public bool Boxed { get; set; } = true;

    private string WrapperClass => Boxed
        ? "lg:sticky lg:top-[10.5rem] sm:bg-rw-dark-secondary sm:border sm:border-rw-border sm:rounded-xl sm:overflow-hidden"
        : "mb-8 border-l-[3px] border-l-rw-accent pl-4 py-1";

    private string HeaderClass => Boxed
        ? "pt-[18px] pb-4 border-b border-rw-border sm:px-6"
        : "mb-3";

    private string TitleClass => Boxed
        ? "block text-xs font-bold uppercase tracking-[0.14em] text-rw-text-secondary"
        : "block text-xs uppercase tracking-[0.09em] text-rw-text-muted";

    /// <summary>
    /// In the inline band the body gets no padding class; the band's left rule and padding sit on
    /// the wrapper instead.
    /// </summary>
    private string BodyClass => Boxed
        ? "pt-4 pb-6 sm:px-6"
        : "";

    // A track line that isn't plainly priced but has a positive amount reads as "from" that amount.
    private static bool TrackFloor(StationLine line) =>
        line.Track is not null && line.PriceState != LinePrice.Priced && line.Amount is > 0m;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "aside");
        __builder.AddAttribute(1, "class", WrapperClass);
        __builder.AddAttribute(2, "aria-label", Copy.Review.QuoteTitle);
        __builder.AddAttribute(3, "data-station-summary", "1");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", HeaderClass);
        __builder.OpenElement(6, "span");
        __builder.AddAttribute(7, "class", TitleClass);
        __builder.AddContent(8, Copy.Review.QuoteTitle);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n    ");
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", BodyClass);
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "grid gap-1.5 mb-3");
        foreach (StationLine line in Quote.Lines)
        {
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "data-summary-line", line.StepKey);
            __builder.AddAttribute(16, "class", "flex justify-between gap-4 text-sm");
            __builder.OpenElement(17, "span");
            // A torch line that is not kept is struck through and muted but still listed with its
            // price. Kept torch lines render normally and gain the marker and detail below.
            __builder.AddAttribute(18, "class", "text-rw-text min-w-0 " + (line.IsTorch && !line.IsTorchKept ? "line-through text-rw-text-muted" : ""));
            // Kind is preferred as the row label; a null, empty or whitespace Kind falls back to
            // Title.
            __builder.AddContent(19, string.IsNullOrWhiteSpace(line.Kind) ? line.Title : line.Kind);
            // The or-pattern binds to StepKey alone, so this reads as Chosen non-null and StepKey
            // one of the three keys, which makes Chosen! non-null below. Example: if Chosen holds
            // only cobot, a camera line is marked as defaulted and the cobot line is not; a null
            // Chosen marks nothing.
            bool defaultable = Chosen is not null && line.StepKey is "camera" or "cobot" or "machine";
            if (defaultable && !Chosen!.Contains(line.StepKey))
            {
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "ml-1.5 px-1.5 py-0.5 rounded border border-rw-border text-rw-text-muted text-xs");
                __builder.AddContent(22, Copy.Labels.DefaultedLine);
                __builder.CloseElement();
            }
            if (line.IsTorchKept)
            {
                // The kept-torch marker is skipped when its copy text is null or empty.
                string torchMarker = Copy.Torch.Marker;
                if (torchMarker != null && torchMarker.Length > 0)
                {
                    __builder.OpenElement(23, "span");
                    __builder.AddAttribute(24, "data-summary-torch-marker", "1");
                    __builder.AddAttribute(25, "class", "ml-1.5 px-1.5 py-0.5 rounded border border-rw-border text-rw-text-muted text-xs");
                    __builder.AddContent(26, torchMarker);
                    __builder.CloseElement();
                }
            }
            // A non-empty FreeTextValue is appended after a dash in monospace, inside the label
            // span.
            string freeText = line.FreeTextValue;
            if (freeText != null && freeText.Length > 0)
            {
                __builder.OpenElement(27, "span");
                __builder.AddAttribute(28, "class", "text-rw-text-muted font-mono text-xs");
                __builder.AddContent(29, "— ");
                __builder.AddContent(30, freeText);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\n                    ");
            __builder.OpenComponent<PriceTag>(32);
            __builder.AddComponentParameter(33, "Copy", Copy);
            // TrackFloor turns an unpriced track line with a positive amount into a Priced tag
            // with ShowFrom set. Example: a track line with PriceState QuotedPerProject and Amount
            // 1200 goes in as Priced, ShowFrom true, Amount 1200. With Amount null or 0, the
            // original state passes through and ShowFrom is false.
            __builder.AddComponentParameter(34, "State", TrackFloor(line) ? LinePrice.Priced : line.PriceState);
            __builder.AddComponentParameter(35, "ShowFrom", TrackFloor(line));
            __builder.AddComponentParameter(36, "Amount", line.Amount);
            __builder.AddComponentParameter(37, "Currency", Quote.Currency);
            __builder.AddComponentParameter(38, "Language", Language);
            // ShowNet is off for every row, and the currency comes from the quote rather than the
            // line.
            __builder.AddComponentParameter(39, "ShowNet", false);
            __builder.AddComponentParameter(40, "Class", "font-mono text-sm shrink-0");
            __builder.CloseComponent();
            __builder.CloseElement();
            // An axis line gets an indented sub-row with its track's Subtotal, falling back to the
            // line Title when there is no track or no subtotal.
            if (line.StepKey == "axis")
            {
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "data-summary-axis", "1");
                __builder.AddAttribute(43, "class", "-mt-1 pl-3 text-xs text-rw-text-muted");
                __builder.AddContent(44, line.Track?.Subtotal ?? line.Title);
                __builder.CloseElement();
            }
            if (line.IsTorchKept)
            {
                TorchLineDetail? torchDetail = line.TorchDetail;
                if (torchDetail is not null)
                {
                    __builder.OpenElement(45, "div");
                    __builder.AddAttribute(46, "data-summary-torch-detail", torchDetail.VariantKey);
                    __builder.AddAttribute(47, "class", "text-xs text-rw-text-muted -mt-1");
                    // The detail joins the line Title and the variant's AngleIdentity with a
                    // middle dot, dropping empty parts; with an empty AngleIdentity only the title
                    // remains.
                    __builder.AddContent(48, string.Join(" · ", new[] { line.Title, torchDetail.AngleIdentity }.Where(part => part.Length > 0)));
                    __builder.CloseElement();
                }
            }
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(49, "\n\n        ");
        __builder.OpenElement(50, "div");
        __builder.AddAttribute(51, "class", "flex justify-between items-baseline gap-4 pt-3 border-t border-rw-border");
        __builder.OpenElement(52, "span");
        __builder.AddAttribute(53, "class", "text-sm text-rw-text-secondary");
        __builder.AddContent(54, Copy.Review.TotalLabel);
        __builder.CloseElement();
        __builder.AddMarkupContent(55, "\n            ");
        // The total row leaves formatting to StationTotal and passes separate classes for its
        // muted, one-time and quoted parts.
        __builder.OpenComponent<StationTotal>(56);
        __builder.AddComponentParameter(57, "Quote", Quote);
        __builder.AddComponentParameter(58, "Copy", Copy);
        __builder.AddComponentParameter(59, "Language", Language);
        __builder.AddComponentParameter(60, "Class", "font-mono text-lg font-semibold text-rw-accent");
        __builder.AddComponentParameter(61, "MutedClass", "text-rw-text-muted text-[0.72em] font-normal");
        __builder.AddComponentParameter(62, "OneTimeClass", "text-rw-text-muted text-[0.72em] font-normal font-sans whitespace-nowrap");
        __builder.AddComponentParameter(63, "QuotedClass", "font-mono text-sm text-rw-text-secondary");
        __builder.CloseComponent();
        __builder.CloseElement();
        RecurringOffer? recurring = Quote.Recurring;
        if (recurring is not null)
        {
            __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "data-summary-recurring", "1");
            __builder.AddAttribute(66, "class", "pt-2");
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "flex justify-between items-baseline gap-3");
            __builder.OpenElement(69, "span");
            __builder.AddAttribute(70, "class", "text-sm text-rw-text-secondary");
            __builder.AddContent(71, Copy.Addon.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\n                    ");
            __builder.OpenElement(73, "span");
            __builder.AddAttribute(74, "class", "text-sm text-right");
            // The offer is rendered twice through RecurringTag: first the figure beside the add-on
            // name with Terms off, then the terms below it with Figure off.
            __builder.OpenComponent<RecurringTag>(75);
            __builder.AddComponentParameter(76, "Recurring", recurring);
            __builder.AddComponentParameter(77, "Copy", Copy);
            __builder.AddComponentParameter(78, "Language", Language);
            __builder.AddComponentParameter(79, "Terms", false);
            __builder.AddComponentParameter(80, "Class", "inline-flex flex-wrap justify-end items-baseline");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\n                ");
            __builder.OpenComponent<RecurringTag>(82);
            __builder.AddComponentParameter(83, "Recurring", recurring);
            __builder.AddComponentParameter(84, "Copy", Copy);
            __builder.AddComponentParameter(85, "Language", Language);
            __builder.AddComponentParameter(86, "Figure", false);
            __builder.AddComponentParameter(87, "Class", "block mt-1");
            __builder.AddComponentParameter(88, "TermsClass", "grid gap-y-0.5 text-rw-text-muted text-[0.72em] leading-relaxed");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // The link appears only for a non-empty ShareUrl, unlike ReviewStep's share block, which
        // renders regardless. Its text is the share title followed by an arrow, not the URL
        // itself.
        string? shareUrl = ShareUrl;
        if (shareUrl != null && shareUrl.Length > 0)
        {
            __builder.OpenElement(89, "a");
            __builder.AddAttribute(90, "href", ShareUrl);
            __builder.AddAttribute(91, "class", "inline-block mt-3 text-xs text-rw-text-muted hover:text-rw-text break-all");
            __builder.AddContent(92, Copy.Labels.ShareTitle);
            __builder.AddContent(93, " →");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
