/*
 * Renders the review step as a two-column grid. The main column passes the quote, vision quote,
 * structure, copy, enquiry fragment and the inherited selection members on to ReviewQuote. The
 * side column stacks the installation block, the safety addendum and the share link. The
 * installation block appears only when the structure names an installation step and the quote has
 * a line for that key. Its site-condition answers are links that carry the new selection in an
 * href and, when interactive, route the click through Choose instead. BuyerSuppliesRobot scopes
 * both the own-equipment condition and the safety addendum's intro and items.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace PribeVio.Configurator.Components;

/// <summary>
/// Review step: the quote (<see cref="ReviewQuote"/>, which also carries the enquiry handed in
/// through <see cref="Enquiry"/>) in the main column, and beside it the installation block, the
/// safety addendum and the share link.
/// </summary>
public class ReviewStep : StepComponentBase
{
    /// <summary>The line(s) to quote. Per-line amounts and the total are computed in the page.</summary>
    [Parameter, EditorRequired] public StationQuote Quote { get; set; } = default!;

    // Optional: the two-panel demo page has no vision track.
    [Parameter] public VisionQuote? Vision { get; set; }

    // True when the buyer brings their own robot; the safety addendum is scoped accordingly.
    [Parameter] public bool BuyerSuppliesRobot { get; set; }

    /// <summary>
    /// Whether the installation block adds the own-equipment condition: the buyer brings their
    /// own robot, or the machine line is not supplied.
    /// </summary>
    private bool BringsOwnEquipment => BuyerSuppliesRobot || Quote.Line("machine")?.PriceState == LinePrice.NotSupplied;

    /// <summary>
    /// The enquiry, assembled in <c>ConfiguratorPage</c> and handed on to <see cref="ReviewQuote"/>.
    /// </summary>
    [Parameter] public RenderFragment<StationQuote>? Enquiry { get; set; }

    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();

    /// <summary>The decisions this quote was priced from — owns the installation block's shape.</summary>
    [Parameter] public ConfiguratorStructure Structure { get; set; } = new();
    [Parameter, EditorRequired] public string Language { get; set; } = "";
    [Parameter] public string ShareUrl { get; set; } = "";

    /// <summary>
    /// Builds the markup directly with RenderTreeBuilder. Each sequence number is a fixed constant
    /// tied to its call site so Blazor's diff can match frames between renders. New calls need
    /// fresh numbers rather than renumbering or reusing existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "grid gap-x-10 gap-y-8 items-start lg:grid-cols-[minmax(0,1fr)_360px]");
        __builder.OpenComponent<ReviewQuote>(2);
        __builder.AddComponentParameter(3, "Copy", Copy);
        __builder.AddComponentParameter(4, "Quote", Quote);
        __builder.AddComponentParameter(5, "Vision", Vision);
        __builder.AddComponentParameter(6, "Structure", Structure);
        __builder.AddComponentParameter(7, "Language", Language);
        __builder.AddComponentParameter(8, "Enquiry", Enquiry);
        // Selection, Path, HrefFor and OnChange are not declared in this class; they are inherited
        // and passed through so ReviewQuote works on the same selection state.
        __builder.AddComponentParameter(9, "Selection", Selection);
        __builder.AddComponentParameter(10, "Path", Path);
        __builder.AddComponentParameter(11, "HrefFor", HrefFor);
        // OnChange is rewrapped as an EventCallback<StationSelection> with this component as
        // receiver, so when ReviewQuote invokes it Blazor re-renders this component afterwards.
        __builder.AddComponentParameter(12, "OnChange", EventCallback.Factory.Create<StationSelection>(this, OnChange));
        __builder.CloseComponent();
        __builder.AddMarkupContent(13, "\n\n");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "grid gap-6 content-start");
        // The installation block has two gates: the structure must define an installation step,
        // and the quote must contain a line under its key. If either is missing, nothing is
        // rendered and the side column starts with the safety addendum.
        if (Structure.Installation is not null)
        {
            StationLine? installationLine = Quote.Line(Structure.Installation.Key);
            if (installationLine is not null)
            {
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "data-installation", "1");
                __builder.AddAttribute(18, "class", "py-4 border-t border-rw-border lg:border-t-0 lg:pt-0");
                __builder.OpenElement(19, "h4");
                __builder.AddAttribute(20, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-2");
                __builder.AddContent(21, Copy.Installation.Title);
                __builder.CloseElement();
                string lead = Copy.Installation.Lead;
                // A null or empty lead omits the paragraph entirely instead of leaving an empty p
                // element.
                if (lead != null && lead.Length > 0)
                {
                    __builder.OpenElement(22, "p");
                    __builder.AddAttribute(23, "class", "text-sm text-rw-text-secondary leading-relaxed max-w-[70ch] mb-3");
                    __builder.AddContent(24, lead);
                    __builder.CloseElement();
                }
                // The own-equipment condition is appended inside this list, so when Conditions is
                // empty it is never shown, even if BringsOwnEquipment is true.
                if (Copy.Installation.Conditions.Count > 0)
                {
                    __builder.OpenElement(25, "h5");
                    __builder.AddAttribute(26, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
                    __builder.AddContent(27, Copy.Installation.ConditionsTitle);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(28, "\n            ");
                    __builder.OpenElement(29, "ul");
                    __builder.AddAttribute(30, "data-installation-conditions", "1");
                    __builder.AddAttribute(31, "class", "grid gap-1 mb-3");
                    foreach (string condition in Copy.Installation.Conditions)
                    {
                        __builder.OpenElement(32, "li");
                        __builder.AddAttribute(33, "class", "text-xs text-rw-text-secondary leading-relaxed pl-4 relative");
                        __builder.AddMarkupContent(34, "<span class=\"absolute left-0 text-rw-text-muted\" aria-hidden=\"true\">&ndash;</span>\n                        ");
                        __builder.AddContent(35, new MarkupString(CopyMarkup.ToHtml(condition)));
                        __builder.CloseElement();
                    }
                    // Example: with BuyerSuppliesRobot false and the machine line's PriceState
                    // NotSupplied, this gives true and the extra condition is added. A quote
                    // without a machine line yields null from Quote.Line, so the comparison is
                    // false and BuyerSuppliesRobot alone decides.
                    if (BringsOwnEquipment)
                    {
                        string ownEquipment = Copy.Installation.ConditionOwnEquipment;
                        if (ownEquipment != null && ownEquipment.Length > 0)
                        {
                            __builder.OpenElement(36, "li");
                            __builder.AddAttribute(37, "data-installation-own-equipment", "1");
                            __builder.AddAttribute(38, "class", "text-xs text-rw-text-secondary leading-relaxed pl-4 relative");
                            __builder.AddMarkupContent(39, "<span class=\"absolute left-0 text-rw-text-muted\" aria-hidden=\"true\">&ndash;</span>\n                        ");
                            __builder.AddContent(40, new MarkupString(CopyMarkup.ToHtml(ownEquipment)));
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
                // ChildContent is a RenderFragment whose builder parameter is named answers;
                // everything inside it is written to that builder, not to __builder.
                __builder.OpenComponent<Question>(41);
                __builder.AddComponentParameter(42, "Label", Copy.Installation.QuestionLabel);
                __builder.AddAttribute(43, "ChildContent", (RenderFragment)(answers =>
                {
                    // Answers come from StationSelection.SiteAnswers in order, and
                    // Copy.Installation.Answer(index) labels each by position, so the copy's
                    // answer order has to line up with that list.
                    for (int index = 0; index < StationSelection.SiteAnswers.Count; index++)
                    {
                        // answer is declared inside the loop body, so each href and click handler
                        // captures its own value rather than the last one.
                        SiteCondition answer = StationSelection.SiteAnswers[index];
                        // Both aria-pressed and the accent styling come from this equality; if
                        // Selection.Site matches no answer, none is shown as pressed.
                        bool pressed = Selection.Site == answer;
                        answers.OpenElement(44, "a");
                        // The href and the click handler carry the same selection: the current one
                        // with Site replaced and Step pinned to Review, so picking an answer keeps
                        // the buyer on this step.
                        answers.AddAttribute(45, "href", Href(Selection with { Site = answer, Step = ConfiguratorStep.Review }));
                        answers.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(Selection with { Site = answer, Step = ConfiguratorStep.Review })));
                        // When Interactive is true the browser's default navigation is suppressed
                        // and Choose handles the click; otherwise the plain href navigation
                        // applies.
                        answers.AddEventPreventDefaultAttribute(47, "onclick", Interactive);
                        answers.AddAttribute(48, "data-site", StationSelection.SiteName(answer));
                        answers.AddAttribute(49, "aria-pressed", pressed ? "true" : "false");
                        answers.AddAttribute(50, "class", "px-3.5 py-2 rounded-lg border text-sm transition-colors " + (pressed ? "border-rw-accent text-rw-accent" : "border-rw-border text-rw-text-secondary hover:border-rw-border-hover hover:text-rw-text"));
                        answers.AddContent(51, Copy.Installation.Answer(index));
                        answers.CloseElement();
                    }
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(52, "\n\n        ");
                __builder.OpenElement(53, "p");
                __builder.AddAttribute(54, "data-installation-note", "1");
                __builder.AddAttribute(55, "class", "text-xs text-rw-text-muted leading-relaxed mt-2 max-w-[70ch]");
                // Only QuotedPerProject shows QuotedNote; every other price state of the
                // installation line falls back to SurveyNote.
                __builder.AddContent(56, installationLine.PriceState == LinePrice.QuotedPerProject ? Copy.Installation.QuotedNote : Copy.Installation.SurveyNote);
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        // The whole safety addendum, heading included, is skipped when its copy reports no
        // content.
        if (Copy.Safety.HasContent)
        {
            __builder.OpenElement(57, "div");
            __builder.AddAttribute(58, "class", "bg-rw-red/[0.04] px-5 py-4");
            __builder.OpenElement(59, "h4");
            __builder.AddAttribute(60, "class", "text-xs uppercase tracking-[0.09em] text-rw-red mb-2");
            __builder.AddContent(61, Copy.Safety.Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(62, "\n        ");
            __builder.OpenElement(63, "p");
            __builder.AddAttribute(64, "class", "text-sm text-rw-text-secondary leading-relaxed mb-3");
            // IntroFor and ItemsFor pick the wording by BuyerSuppliesRobot. The intro and item
            // texts go through CopyMarkup.ToHtml and are inserted as MarkupString, so they render
            // as HTML rather than escaped text; titles and labels stay plain text.
            __builder.AddContent(65, new MarkupString(CopyMarkup.ToHtml(Copy.Safety.IntroFor(BuyerSuppliesRobot))));
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\n        ");
            __builder.OpenElement(67, "dl");
            __builder.AddAttribute(68, "class", "grid sm:grid-cols-2 gap-x-8 gap-y-2");
            foreach (SafetyItem item in Copy.Safety.ItemsFor(BuyerSuppliesRobot))
            {
                __builder.OpenElement(69, "div");
                __builder.AddAttribute(70, "class", "text-xs leading-relaxed");
                __builder.OpenElement(71, "dt");
                __builder.AddAttribute(72, "class", "text-rw-text font-semibold");
                __builder.AddContent(73, item.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(74, "\n                    ");
                __builder.OpenElement(75, "dd");
                __builder.AddAttribute(76, "class", "text-rw-text-secondary");
                __builder.AddContent(77, new MarkupString(CopyMarkup.ToHtml(item.Text)));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The share block is always rendered, even when ShareUrl is empty. The URL is shown as
        // selectable text in a paragraph, not as a link.
        __builder.OpenElement(78, "div");
        __builder.OpenElement(79, "h4");
        __builder.AddAttribute(80, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-2");
        __builder.AddContent(81, Copy.Labels.ShareTitle);
        __builder.CloseElement();
        __builder.AddMarkupContent(82, "\n    ");
        __builder.OpenElement(83, "p");
        __builder.AddAttribute(84, "data-share-url", "1");
        __builder.AddAttribute(85, "aria-label", Copy.Labels.ShareTitle);
        __builder.AddAttribute(86, "class", "w-full rounded-lg border border-rw-border bg-rw-dark px-3.5 py-2.5 font-mono text-xs leading-relaxed text-rw-text-secondary break-all select-all");
        __builder.AddContent(87, ShareUrl);
        __builder.CloseElement();
        __builder.AddMarkupContent(88, "\n    ");
        __builder.OpenElement(89, "p");
        __builder.AddAttribute(90, "class", "text-xs text-rw-text-muted mt-2");
        __builder.AddContent(91, Copy.Labels.ShareHint);
        __builder.CloseElement();
        // The last three closes end, in order, the share block, the side column and the outer
        // grid. The installation and safety branches close their own elements, so the stack
        // balances whichever branches ran.
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
