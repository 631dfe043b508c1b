/*
 * Builds the axis step's markup by hand in BuildRenderTree. It renders a card of axis option
 * tiles, then a rotary card when the quote's axis line has rotary choices and a track card when
 * that line has a track, with an optional StationSummary beside them. The quote's "axis" line
 * drives what the cards show, while unselected tiles get their prices from StationBuilder.Preview
 * for that option. Every choice is a link: its href comes from Href on a changed copy of
 * Selection, and its click calls Choose with the same copy. While Interactive is true, the
 * browser's default navigation is prevented. OnParametersSet reloads the step definition and step
 * copy that the options card reads, on each parameter change before the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PribeVio.Configurator.Catalog;
using System.Globalization;

namespace PribeVio.Configurator.Components;

/// <summary>
/// The axis step, where the buyer decides how the robot is placed: one of the configured axis
/// options, a rotary variant, or a rail track built from sections up to its maximum length.
/// </summary>
public class AxisStep : StepComponentBase
{
    /// <summary>The id of the track card, so a page can scroll to it.</summary>
    public const string TrackAnchor = "track-length";

    /// <summary>
    /// Shared Tailwind class strings. All three cards reuse the card, header and title classes, and
    /// the track card's notices share NoticeClass. A stepper control takes StepperButtonClass when
    /// it is a link and StepperOffClass when it is an inert span of the same size, so a disabled +
    /// or − keeps the row aligned.
    /// </summary>
    const string CardClass = "sm:bg-rw-card sm:border sm:border-rw-border sm:rounded-xl sm:p-6";
    const string CardHeaderClass = "flex items-center gap-3 pb-3.5 border-b border-rw-text-secondary sm:-mx-6 sm:px-6 sm:pb-4";
    const string CardTitleClass = "text-xl font-bold tracking-[-0.2px] leading-tight text-rw-text";
    const string NoticeClass = "mt-5 border-l-2 border-l-rw-accent/60 pl-3 py-2 text-sm text-rw-text-secondary";
    const string StepperButtonClass = "inline-flex items-center justify-center w-12 h-12 rounded-lg border border-rw-border text-rw-text hover:border-rw-accent hover:text-rw-accent transition-colors";
    const string StepperOffClass = "inline-flex items-center justify-center w-12 h-12 text-rw-text-muted";

    /// <summary>
    /// The priced quote for the whole station; the axis line, the cobot line and any track reset
    /// are read from it during each render.
    /// </summary>
    [Parameter, EditorRequired] public StationQuote Quote { get; set; } = default!;
    /// <summary>
    /// Used only to build preview lines for option tiles, so a tile can show what choosing that
    /// option would produce before it is selected.
    /// </summary>
    [Inject] StationBuilder Builder { get; set; } = default!;

    /// <summary>
    /// Defaults keep the step renderable when a page does not pass these parameters.
    /// </summary>
    [Parameter, EditorRequired] public ConfiguratorStructure Structure { get; set; } = new();
    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();
    [Parameter, EditorRequired] public PublishedCatalog Catalog { get; set; } = PublishedCatalog.Empty;
    [Parameter, EditorRequired] public string Language { get; set; } = "";

    /// <summary>
    /// Carried from the choice step. When the buyer supplies the robot, the step shows its
    /// own-robot note below the axis options.
    /// </summary>
    [Parameter] public bool BuyerSuppliesRobot { get; set; }

    /// <summary>
    /// Looked up again on each access, so it follows the current Quote. When it is null, neither
    /// the rotary nor the track card renders and only the options card is shown.
    /// </summary>
    StationLine? Line => Quote.Line("axis");
    ExternalAxisCopy Axis => Copy.ExternalAxis;

    /// <summary>
    /// The axis step definition and its text, replaced from Structure and Copy whenever parameters
    /// arrive.
    /// </summary>
    StepDefinition _step = new();
    StepCopy _stepCopy = new();

    protected override void OnParametersSet()
    {
        // Falls back to an empty definition when the structure has no axis step, so the options
        // loop never works on null.
        _step = Structure.Step("axis") ?? new StepDefinition();
        _stepCopy = Copy.StepCopyFor("axis");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer grid. With ShowSummary it becomes two columns on large screens: the cards on the
        // left and a 360px StationSummary on the right; otherwise it has one column. Sequence
        // numbers passed to the builder stay fixed per call site because Blazor's diff matches
        // frames by them, so a new call needs its own unused number.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ShowSummary
            ? "grid grid-cols-1 lg:grid-cols-[minmax(0,1fr)_360px] gap-8 items-start"
            : "grid grid-cols-1 gap-8 items-start");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "min-w-0 grid gap-8");

        // The options card always renders, and the other two depend on the axis line's shape. The
        // patterns also bind the non-null line and track, so the render methods need no null
        // checks. Both patterns can match for the same line, and then both cards render.
        RenderOptionsCard(builder);
        if (Line is { RotaryChoices.Count: > 0 } rotaryLine) RenderRotaryCard(builder, rotaryLine);
        if (Line is { Track: { } track } trackLine) RenderTrackCard(builder, trackLine, track);

        builder.CloseElement();

        if (ShowSummary)
        {
            // The summary uses numbers 219–222, above every number used by the cards, so all
            // numbers in this method stay distinct.
            builder.OpenComponent<StationSummary>(219);
            builder.AddComponentParameter(220, "Quote", Quote);
            builder.AddComponentParameter(221, "Copy", Copy);
            builder.AddComponentParameter(222, "Language", Language);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    void RenderOptionsCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "section");
        builder.AddAttribute(5, "data-axis-card", "1");
        builder.AddAttribute(6, "class", CardClass);
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", CardHeaderClass);
        // The options card is numbered 1; the rotary and track cards both carry 2.
        builder.AddMarkupContent(9, StepNumber("1"));
        builder.OpenElement(10, "h2");
        builder.AddAttribute(11, "class", CardTitleClass);
        builder.AddContent(12, _stepCopy.RailLabel);
        builder.CloseElement();
        builder.CloseElement();

        // YourCobot gets the quote's cobot line, the step copy and the structure's external-axis
        // rules, and may return null, in which case the paragraph is left out.
        var yourCobot = ExternalAxisText.YourCobot(Quote.Line("cobot"), _stepCopy, Structure.ExternalAxis);
        if (yourCobot is not null)
        {
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "data-axis-your-cobot", "1");
            builder.AddAttribute(15, "class", "pt-5 text-sm text-rw-text-muted");
            builder.AddContent(16, yourCobot);
            builder.CloseElement();
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "grid gap-2.5 pt-5");
        builder.AddAttribute(19, "role", "list");
        // One link tile per configured axis option, in the definition's order. Each iteration's
        // closure captures its own option, so every tile's click chooses its own key.
        foreach (var option in _step.Options)
        {
            // The comparison ignores case, so a stored axis "Track" still marks the tile keyed
            // "track" as selected.
            var selected = string.Equals(option.Key, Selection.Axis, StringComparison.OrdinalIgnoreCase);
            var optionCopy = _stepCopy.OptionCopyFor(option.Key);

            builder.OpenElement(20, "a");
            builder.AddAttribute(21, "role", "listitem");
            builder.AddAttribute(22, "data-axis-option", option.Key);
            // The href carries the same target selection as the click handler. Without
            // interactivity the link navigates to it; with Interactive true, the default
            // navigation is prevented and Choose handles the change.
            builder.AddAttribute(23, "href", Href(Selection.WithOption("axis", option.Key)));
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(Selection.WithOption("axis", option.Key))));
            builder.AddEventPreventDefaultAttribute(25, "onclick", Interactive);
            // A null value makes Blazor leave the attribute out, so unselected tiles carry no
            // aria-current at all.
            builder.AddAttribute(26, "aria-current", selected ? "true" : null);
            builder.AddAttribute(27, "class", Tile(selected));
            if (selected)
            {
                // The accent bar and the check mark are decorative and hidden from assistive
                // technology; aria-current carries the selected state.
                builder.AddMarkupContent(28, "<span data-selected-marker=\"1\" class=\"absolute left-0 top-2.5 bottom-2.5 w-0.5 bg-rw-accent\" aria-hidden=\"true\"></span>");
                builder.AddMarkupContent(29, "<span class=\"absolute top-3 right-3.5 text-rw-accent\" aria-hidden=\"true\">&#10003;</span>");
            }
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "min-w-0 pr-6");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "flex justify-between items-baseline gap-4");
            builder.OpenElement(34, "h3");
            builder.AddAttribute(35, "class", "text-base font-semibold tracking-tight " + (selected ? "text-rw-accent" : ""));
            builder.AddContent(36, optionCopy.Name);
            builder.CloseElement();
            // TilePrice may render nothing, for example for an option marked NoLine or an
            // unselected track option.
            builder.AddContent(38, TilePrice(option, selected));
            builder.CloseElement();
            // TileSubs yields zero or more short lines under the name, and each line becomes its
            // own div.
            foreach (var sub in TileSubs(option, optionCopy, selected))
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "text-xs text-rw-text-muted mt-0.5");
                builder.AddContent(41, sub);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The own-robot note appears only when the parameter is set and the step copy has a
        // non-empty note.
        if (BuyerSuppliesRobot && _stepCopy.OwnRobotNote is { Length: > 0 } ownRobotNote)
        {
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "data-axis-own-robot", "1");
            builder.AddAttribute(44, "class", "mt-4 text-sm text-rw-text-secondary leading-relaxed");
            builder.AddContent(45, ownRobotNote);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    void RenderRotaryCard(RenderTreeBuilder builder, StationLine line)
    {
        builder.OpenElement(46, "section");
        builder.AddAttribute(47, "data-rotary-card", "1");
        builder.AddAttribute(48, "class", CardClass);
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", CardHeaderClass);
        builder.AddMarkupContent(51, StepNumber("2"));
        builder.OpenElement(52, "h2");
        builder.AddAttribute(53, "class", CardTitleClass);
        builder.AddContent(54, Axis.RotaryTitle);
        builder.CloseElement();
        builder.CloseElement();

        // The lead is converted by CopyMarkup.ToHtml and added as a MarkupString, so it is
        // inserted as HTML rather than as escaped text.
        if (line.Lead is { Length: > 0 } lead)
        {
            builder.OpenElement(55, "p");
            builder.AddAttribute(56, "class", "text-rw-text-secondary text-base mt-4");
            builder.AddContent(57, (MarkupString)CopyMarkup.ToHtml(lead));
            builder.CloseElement();
        }

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "role", "radiogroup");
        builder.AddAttribute(60, "aria-label", Axis.RotaryTitle);
        builder.AddAttribute(61, "class", "grid gap-2 mt-4");
        // Rotary variants render as links with radio semantics. aria-checked comes from each
        // choice's Selected flag, not from comparing keys with Selection.
        foreach (var choice in line.RotaryChoices)
        {
            builder.OpenElement(62, "a");
            builder.AddAttribute(63, "role", "radio");
            builder.AddAttribute(64, "aria-checked", choice.Selected ? "true" : "false");
            builder.AddAttribute(65, "data-rotary-variant", choice.Key);
            // RotaryTarget also sets the axis to rotary, so picking a variant switches the axis if
            // another option was chosen.
            builder.AddAttribute(66, "href", Href(RotaryTarget(choice.Key)));
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(RotaryTarget(choice.Key))));
            builder.AddEventPreventDefaultAttribute(68, "onclick", Interactive);
            builder.AddAttribute(69, "class", "relative flex gap-3 items-start py-2.5 pl-3 transition-colors");
            if (choice.Selected)
            {
                builder.AddMarkupContent(70, "<span data-selected-marker=\"1\" class=\"absolute left-0 top-1.5 bottom-1.5 w-0.5 bg-rw-accent\" aria-hidden=\"true\"></span>");
            }
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "min-w-0 flex-1");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "block text-sm font-semibold " + (choice.Selected ? "text-rw-accent" : ""));
            builder.AddContent(75, choice.Name);
            builder.CloseElement();
            if (choice.Parameters.Count > 0)
            {
                builder.OpenElement(76, "span");
                builder.AddAttribute(77, "data-rotary-parameters", "1");
                builder.AddAttribute(78, "class", "block text-xs text-rw-text-muted leading-relaxed");
                // The parameters are joined into one line, so ["A", "B"] becomes "A · B". The span
                // is skipped when the list is empty.
                builder.AddContent(79, string.Join(" · ", choice.Parameters));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "class", "shrink-0 text-right");
            // Each variant gets its own PriceTag with the choice's state and amount, so variants
            // are priced independently of each other.
            builder.OpenComponent<PriceTag>(83);
            builder.AddComponentParameter(84, "Copy", Copy);
            builder.AddComponentParameter(85, "State", choice.State);
            builder.AddComponentParameter(86, "Amount", choice.Amount);
            builder.AddComponentParameter(87, "Currency", Selection.Currency);
            builder.AddComponentParameter(88, "Language", Language);
            builder.AddComponentParameter(89, "ShowNet", false);
            builder.AddComponentParameter(90, "Class", "font-mono text-xs text-rw-text-secondary");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    void RenderTrackCard(RenderTreeBuilder builder, StationLine line, TrackQuote track)
    {
        builder.OpenElement(91, "section");
        // TrackAnchor is the scroll target. The scroll margin keeps the card's top 10.5rem below
        // the viewport edge when it is scrolled into view.
        builder.AddAttribute(92, "id", TrackAnchor);
        builder.AddAttribute(93, "data-track-card", "1");
        builder.AddAttribute(94, "style", "scroll-margin-top: 10.5rem");
        builder.AddAttribute(95, "class", CardClass);
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", CardHeaderClass);
        builder.AddMarkupContent(98, StepNumber("2"));
        builder.OpenElement(99, "h2");
        builder.AddAttribute(100, "class", CardTitleClass);
        builder.AddContent(101, Axis.LengthTitle);
        builder.CloseElement();
        builder.CloseElement();

        // The over-cap notice needs both a TrackReset on the quote and a non-empty OverCapNotice
        // template, which OverCapText fills with the reset's numbers.
        if (Quote.TrackReset is { } reset && Axis.OverCapNotice is { Length: > 0 })
        {
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "data-track-over-cap", "1");
            builder.AddAttribute(104, "class", NoticeClass);
            builder.AddMarkupContent(105, "<span aria-hidden=\"true\">&#9888;</span> ");
            builder.AddContent(106, OverCapText(reset));
            builder.CloseElement();
        }

        // A track with no sections gets the empty notice in place of the drawing.
        if (track.HasNoSections)
        {
            var first = track.Sections.FirstOrDefault();
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "data-track-empty", "1");
            builder.AddAttribute(109, "class", NoticeClass);
            builder.AddMarkupContent(110, "<span aria-hidden=\"true\">&#9888;</span> ");
            builder.AddContent(111, Axis.EmptyNotice);
            // The fix link appears only when a section list exists and EmptyFix is non-empty. It
            // targets one unit of the first listed section, and EmptyFix receives that section's
            // length as {0}.
            if (first is not null && Axis.EmptyFix is { Length: > 0 })
            {
                builder.OpenElement(112, "a");
                builder.AddAttribute(113, "data-track-empty-fix", "1");
                builder.AddAttribute(114, "href", Href(StepperTarget(first.Key, 1)));
                builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(StepperTarget(first.Key, 1))));
                builder.AddEventPreventDefaultAttribute(116, "onclick", Interactive);
                builder.AddAttribute(117, "class", "ml-1 text-rw-accent underline decoration-dotted underline-offset-2");
                builder.AddContent(118, Fmt(Axis.EmptyFix, first.LengthM));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // One box per section, each as wide as its length.
            builder.OpenElement(119, "div");
            // Each unit of each section gets its own box. The flex grow is the section length with
            // a 0% basis, so widths are proportional to metres. For example, two 1 m units and one
            // 2 m unit give grows 1, 1 and 2, and the last box is twice as wide. The invariant
            // culture keeps the CSS number free of locale formatting.
            builder.AddAttribute(120, "data-track-drawing", "1");
            builder.AddAttribute(121, "class", "flex gap-1 pt-5");
            foreach (var part in track.Sections)
            {
                for (var box = 0; box < part.Count; box++)
                {
                    builder.OpenElement(122, "span");
                    builder.AddAttribute(123, "data-track-box", part.LengthM);
                    builder.AddAttribute(124, "style", "flex: " + part.LengthM.ToString(CultureInfo.InvariantCulture) + " 1 0%");
                    builder.AddAttribute(125, "class", "min-w-0 py-1 text-center text-xs font-mono rounded border border-rw-border bg-rw-dark-tertiary text-rw-text-secondary");
                    builder.AddContent(126, Metres(part.LengthM));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.OpenElement(127, "p");
        builder.AddAttribute(128, "data-track-length", "1");
        builder.AddAttribute(129, "class", "pt-3 text-sm text-rw-text-secondary");
        // LengthOfMax receives the current length as {0} and the maximum as {1}. The at-max remark
        // is appended only when the track reports AtMax and the text is non-empty.
        builder.AddContent(130, Fmt(Axis.LengthOfMax, track.LengthM, track.MaxLengthM));
        if (track.AtMax && Axis.AtMax is { Length: > 0 })
        {
            builder.OpenElement(131, "span");
            builder.AddAttribute(132, "data-track-at-max", "1");
            builder.AddMarkupContent(133, " · ");
            builder.AddContent(134, Axis.AtMax);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "grid gap-4 pt-5");
        // One stepper row per section type; both buttons build their targets through StepperTarget
        // with this row's key.
        foreach (var section in track.Sections)
        {
            // Plus is offered only if one more unit still fits. With a length of 5, a 2 m section
            // and a maximum of 6, 5 + 2 = 7 exceeds 6, so plus is disabled.
            var canAdd = track.LengthM + section.LengthM <= track.MaxLengthM;
            // Minus is withheld when this row holds exactly one unit and the track's SectionCount
            // is 1. That row then shows the inert minus and, if the text exists, the LastSection
            // note.
            var isLastSection = section.Count == 1 && track.SectionCount == 1;

            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "data-track-row", section.Key);
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "flex items-center gap-3 text-sm");
            builder.OpenElement(142, "span");
            builder.AddAttribute(143, "class", "min-w-0 flex-1 text-rw-text");
            builder.AddContent(144, section.Label);
            builder.CloseElement();

            // Minus also needs a count above zero, so a row at 0 never links to a count of −1.
            if (section.Count > 0 && !isLastSection)
            {
                builder.OpenElement(145, "a");
                builder.AddAttribute(146, "data-track-minus", section.Key);
                builder.AddAttribute(147, "href", Href(StepperTarget(section.Key, section.Count - 1)));
                builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(StepperTarget(section.Key, section.Count - 1))));
                builder.AddEventPreventDefaultAttribute(149, "onclick", Interactive);
                builder.AddAttribute(150, "aria-label", "− " + section.Label);
                builder.AddAttribute(151, "class", StepperButtonClass);
                builder.AddContent(152, "−");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(153, "span");
                builder.AddAttribute(154, "data-track-minus-off", section.Key);
                builder.AddAttribute(155, "class", StepperOffClass);
                builder.AddContent(156, "−");
                builder.CloseElement();
            }

            builder.OpenElement(157, "span");
            builder.AddAttribute(158, "data-track-count", section.Key);
            builder.AddAttribute(159, "class", "w-6 text-center font-mono");
            builder.AddContent(160, section.Count);
            builder.CloseElement();

            if (canAdd)
            {
                builder.OpenElement(161, "a");
                builder.AddAttribute(162, "data-track-plus", section.Key);
                builder.AddAttribute(163, "href", Href(StepperTarget(section.Key, section.Count + 1)));
                builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(StepperTarget(section.Key, section.Count + 1))));
                builder.AddEventPreventDefaultAttribute(165, "onclick", Interactive);
                builder.AddAttribute(166, "aria-label", "+ " + section.Label);
                builder.AddAttribute(167, "class", StepperButtonClass);
                builder.AddContent(168, "+");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(169, "span");
                builder.AddAttribute(170, "data-track-plus-off", section.Key);
                builder.AddAttribute(171, "class", StepperOffClass);
                builder.AddContent(172, "+");
                builder.CloseElement();
            }

            builder.OpenElement(173, "span");
            builder.AddAttribute(174, "class", "w-24 text-right font-mono shrink-0");
            builder.AddContent(175, PartPrice(section));
            builder.CloseElement();
            builder.CloseElement();

            // The per-unit note needs IsPriced; only then is UnitAmount read, and
            // GetValueOrDefault turns a null amount into 0 before formatting.
            if (section.IsPriced && Axis.PerSection is { Length: > 0 })
            {
                builder.OpenElement(176, "div");
                builder.AddAttribute(177, "class", "text-xs text-rw-text-muted mt-0.5");
                builder.AddContent(178, Fmt(Axis.PerSection, Money.Format(section.UnitAmount.GetValueOrDefault(), Selection.Currency, Language)));
                builder.CloseElement();
            }
            // Shown on each row whose plus is disabled. The template gets the section length, the
            // length after adding it and the maximum, so the earlier example reads 2, 7 and 6.
            if (!canAdd && Axis.WouldExceed is { Length: > 0 })
            {
                builder.OpenElement(179, "div");
                builder.AddAttribute(180, "data-track-would-exceed", section.Key);
                builder.AddAttribute(181, "class", "text-xs text-rw-text-secondary mt-0.5");
                builder.AddContent(182, Fmt(Axis.WouldExceed, section.LengthM, track.LengthM + section.LengthM, track.MaxLengthM));
                builder.CloseElement();
            }
            if (isLastSection && Axis.LastSection is { Length: > 0 })
            {
                builder.OpenElement(183, "div");
                builder.AddAttribute(184, "data-track-last-section", section.Key);
                builder.AddAttribute(185, "class", "text-xs text-rw-text-secondary mt-0.5");
                builder.AddContent(186, Axis.LastSection);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The carriage is a fixed row at the end of the same grid: its label, the CarriageFixed
        // text and its PartPrice, with no stepper controls.
        builder.OpenElement(187, "div");
        builder.AddAttribute(188, "data-track-row", "carriage");
        builder.AddAttribute(189, "class", "flex items-center gap-3 text-sm");
        builder.OpenElement(190, "span");
        builder.AddAttribute(191, "class", "min-w-0 flex-1 text-rw-text");
        builder.AddContent(192, track.Carriage.Label);
        builder.CloseElement();
        builder.OpenElement(194, "span");
        builder.AddAttribute(195, "class", "text-rw-text-muted");
        builder.AddContent(196, Axis.CarriageFixed);
        builder.CloseElement();
        builder.OpenElement(198, "span");
        builder.AddAttribute(199, "class", "w-24 text-right font-mono shrink-0");
        builder.AddContent(200, PartPrice(track.Carriage));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Subtotal row: the track's Subtotal text on the left and TrackPrice for the whole axis
        // line on the right.
        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "data-track-subtotal", "1");
        builder.AddAttribute(204, "class", "mt-5 pt-3 border-t border-rw-border flex justify-between items-baseline gap-4 text-sm");
        builder.OpenElement(205, "span");
        builder.AddAttribute(206, "class", "text-rw-text-secondary");
        builder.AddContent(207, track.Subtotal);
        builder.CloseElement();
        builder.OpenElement(209, "span");
        builder.AddAttribute(210, "class", "font-mono text-rw-text");
        builder.AddContent(211, TrackPrice(line));
        builder.CloseElement();
        builder.CloseElement();

        // While the line awaits a price, the MissingPrice label is followed by the line title as
        // resolved by Copy.UnknownTermName for the axis step.
        if (line.PriceState == LinePrice.AwaitingPrice && Copy.Labels.MissingPrice is { Length: > 0 } missingPrice)
        {
            builder.OpenElement(212, "p");
            builder.AddAttribute(213, "data-track-missing", "1");
            builder.AddAttribute(214, "class", "text-xs text-rw-text-muted mt-1 text-right");
            builder.AddContent(215, missingPrice);
            builder.AddContent(216, " ");
            builder.AddContent(217, Copy.UnknownTermName("axis", line.Title));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Copies Selection with the axis set to rotary, the given variant and Step pinned to Axis.
    /// </summary>
    StationSelection RotaryTarget(string variantKey) =>
        Selection with { Axis = "rotary", Rotary = variantKey, Step = ConfiguratorStep.Axis };

    /// <summary>
    /// Copies Selection with the axis forced to track and one section's count set through
    /// Track.With. TrackResetFromM is cleared on every stepper change, so the new selection does
    /// not carry the value from an earlier reset.
    /// </summary>
    StationSelection StepperTarget(string sectionKey, int count) =>
        Selection with
        {
            Axis = "track",
            Track = Selection.Track.With(sectionKey, count),
            Step = ConfiguratorStep.Axis,
            TrackResetFromM = null,
        };

    /// <summary>
    /// Builds the price beside a tile's name. A selected tile uses the real axis line and any other
    /// tile uses a preview of that option. An unselected track option renders nothing here; its
    /// carriage price appears among the lines from TileSubs instead.
    /// </summary>
    RenderFragment TilePrice(OptionDefinition option, bool selected) => builder =>
    {
        if (option.NoLine) return;
        var preview = selected ? Line : Builder.Preview("axis", option.Key, Selection, Structure, Copy, Catalog);
        // This reads as: preview is null || (Track is not null && !selected). A missing preview
        // renders nothing, and a track preview renders only for the selected tile.
        if (preview is null || preview.Track is not null && !selected) return;
        if (preview.RotaryChoices.Count > 0)
        {
            // Only the cheapest priced variant is shown, as a "from" price when there is more
            // than one; the price of the chosen variant follows in the rotary card.
            var cheapest = preview.RotaryChoices.Where(c => c.Amount is { }).MinBy(c => c.Amount);
            builder.OpenElement(223, "span");
            builder.AddAttribute(224, "class", "text-sm shrink-0");
            if (cheapest is not null)
            {
                builder.OpenComponent<PriceTag>(225);
                builder.AddComponentParameter(226, "Copy", Copy);
                builder.AddComponentParameter(227, "State", LinePrice.Priced);
                builder.AddComponentParameter(228, "Amount", cheapest.Amount);
                builder.AddComponentParameter(229, "ShowFrom", preview.RotaryChoices.Count > 1);
                builder.AddComponentParameter(230, "Currency", Selection.Currency);
                builder.AddComponentParameter(231, "Language", Language);
                builder.AddComponentParameter(232, "ShowNet", false);
                builder.AddComponentParameter(233, "Class", "font-mono text-rw-text-secondary");
                builder.CloseComponent();
            }
            else
            {
                // With no priced variant, the preview's own state and amount are shown instead.
                builder.OpenComponent<PriceTag>(234);
                builder.AddComponentParameter(235, "Copy", Copy);
                builder.AddComponentParameter(236, "State", preview.PriceState);
                builder.AddComponentParameter(237, "Amount", preview.Amount);
                builder.AddComponentParameter(238, "Currency", Selection.Currency);
                builder.AddComponentParameter(239, "Language", Language);
                builder.AddComponentParameter(240, "ShowNet", false);
                builder.AddComponentParameter(241, "Class", "font-mono text-rw-text-secondary");
                builder.CloseComponent();
            }
            builder.CloseElement();
            return;
        }
        builder.OpenElement(242, "span");
        builder.AddAttribute(243, "class", "text-sm shrink-0");
        // Only a selected track option reaches this point with a track, and it reuses TrackPrice's
        // logic for partial prices.
        if (preview.Track is not null)
        {
            builder.AddContent(244, TrackPrice(preview));
        }
        else
        {
            builder.OpenComponent<PriceTag>(245);
            builder.AddComponentParameter(246, "Copy", Copy);
            builder.AddComponentParameter(247, "State", preview.PriceState);
            builder.AddComponentParameter(248, "Amount", preview.Amount);
            builder.AddComponentParameter(249, "Currency", Selection.Currency);
            builder.AddComponentParameter(250, "Language", Language);
            builder.AddComponentParameter(251, "ShowNet", false);
            builder.AddComponentParameter(252, "Class", "font-mono text-rw-text-secondary");
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Yields the short lines under an option's name. Only an option whose Composite is "track"
    /// gets more than its plain Sub text; any other option yields Sub when it is non-empty and
    /// nothing otherwise.
    /// </summary>
    IEnumerable<string> TileSubs(OptionDefinition option, OptionCopy optionCopy, bool selected)
    {
        // The structure's track rule supplies the section lengths and maximum for the lengths
        // line, whether or not a track is configured yet.
        var rule = Structure.ExternalAxis.Track;
        if (string.Equals(option.Composite, "track", StringComparison.OrdinalIgnoreCase))
        {
            // Selected, the tile shows the track's length, or that it has no sections yet.
            if (selected && Line?.Track is { } track)
            {
                if (track.HasNoSections)
                {
                    yield return Axis.SubtotalEmpty;
                    yield break;
                }
                // For example, a track of 6 yields "6 m".
                yield return Metres(track.LengthM);
                yield break;
            }

            // Otherwise the tile prices the rail's carriage, or says it has no price yet.
            if (Builder.Preview("axis", option.Key, Selection, Structure, Copy, Catalog)?.Track?.Carriage is
                { IsPriced: true, UnitAmount: { } carriage } && optionCopy.Sub.Length > 0)
            {
                // The Sub template receives the formatted carriage price as {0}. This branch needs
                // a priced carriage with an amount and a non-empty Sub; otherwise SubNoPrice is
                // used if it is non-empty.
                yield return Fmt(optionCopy.Sub, Money.Format(carriage, Selection.Currency, Language));
            }
            else if (optionCopy.SubNoPrice.Length > 0)
            {
                yield return optionCopy.SubNoPrice;
            }

            // The offering's own range of lengths, from the structure.
            var steps = StationBuilder.FormatLengths(optionCopy.Sub2, rule.Sections.Select(s => s.LengthM).ToList(), rule.MaxLengthM);
            // FormatLengths gets the Sub2 template, the lengths of the rule's sections and the
            // rule's maximum; a null result adds no line.
            if (steps is not null) yield return steps;
            yield break;
        }

        if (optionCopy.Sub.Length > 0) yield return optionCopy.Sub;
    }

    /// <summary>One unit's price. The state is said in words, never a blank.</summary>
    string PartPrice(TrackPart part) =>
        part.State switch
        {
            LinePrice.Priced => Money.Format(part.Amount.GetValueOrDefault(), Selection.Currency, Language),
            LinePrice.NotPricedInThisCurrency => Copy.Labels.NotInThisCurrency,
            _ => Copy.Labels.AwaitingPrice,
        };

    /// <summary>The track's own price; a "from" price while only part of it is priced.</summary>
    RenderFragment TrackPrice(StationLine line) => builder =>
    {
        // A line that is not Priced and has no positive amount shows its state through PriceTag.
        // The pattern "is not > 0" also matches a null amount. A Priced state, or any positive
        // amount, takes the path below.
        if (line.PriceState != LinePrice.Priced && line.Amount is not > 0)
        {
            builder.OpenComponent<PriceTag>(262);
            builder.AddComponentParameter(263, "Copy", Copy);
            builder.AddComponentParameter(264, "State", line.PriceState);
            builder.AddComponentParameter(265, "Amount", line.Amount);
            builder.AddComponentParameter(266, "Currency", Selection.Currency);
            builder.AddComponentParameter(267, "Language", Language);
            builder.AddComponentParameter(268, "ShowNet", false);
            builder.AddComponentParameter(269, "Class", "font-mono");
            builder.CloseComponent();
            return;
        }
        // ShowFrom marks a total that is only partly priced. For example, a line awaiting a price
        // with an amount of 4500 shows 4500 as a from-price, while a Priced line shows its amount
        // plainly.
        builder.OpenComponent<PriceTag>(253);
        builder.AddComponentParameter(254, "Copy", Copy);
        builder.AddComponentParameter(255, "State", LinePrice.Priced);
        builder.AddComponentParameter(256, "Amount", line.Amount);
        builder.AddComponentParameter(257, "ShowFrom", line.PriceState != LinePrice.Priced);
        builder.AddComponentParameter(258, "Currency", Selection.Currency);
        builder.AddComponentParameter(259, "Language", Language);
        builder.AddComponentParameter(260, "ShowNet", false);
        builder.AddComponentParameter(261, "Class", "font-mono");
        builder.CloseComponent();
    };

    /// <summary>
    /// What the track's reset did: the requested length, the maximum and the length it was reset to.
    /// </summary>
    string OverCapText(TrackReset reset) => Fmt(Axis.OverCapNotice, reset.RequestedM, reset.MaxM, reset.ResetM);

    /// <summary>
    /// For example, 12 becomes "12 m"; the invariant culture keeps the number the same in every
    /// language.
    /// </summary>
    static string Metres(int metres) => metres.ToString(CultureInfo.InvariantCulture) + " m";

    /// <summary>
    /// Every template is formatted with the invariant culture, so numbers such as lengths are not
    /// localised; money is already formatted by Money.Format before it is passed in. A placeholder
    /// index beyond the arguments given makes string.Format throw a FormatException.
    /// </summary>
    static string Fmt(string template, params object[] arguments) =>
        string.Format(CultureInfo.InvariantCulture, template, arguments);

    /// <summary>
    /// Returns raw markup for the numbered badge. It is added with AddMarkupContent, so the number
    /// is inserted as HTML.
    /// </summary>
    static string StepNumber(string number) =>
        "<span class=\"grid place-items-center w-[26px] h-[26px] shrink-0 text-rw-accent text-xs font-bold leading-none sm:rounded-[3px] sm:bg-rw-accent/10\">"
        + number + "</span>";

    /// <summary>
    /// Selected tiles get the accent border, accent text colour and a tint. Other tiles get the
    /// plain border, a dark background from the sm breakpoint up and a hover background.
    /// </summary>
    static string Tile(bool selected) =>
        "relative block text-left pl-3 py-3 transition-colors duration-150 sm:border sm:rounded-[3px] sm:pl-[15px] sm:pr-[15px] sm:py-[13px] "
        + "hover:border-rw-border-hover focus-visible:outline focus-visible:outline-2 focus-visible:outline-offset-2 focus-visible:outline-rw-accent "
        + (selected ? "border-rw-accent text-rw-text bg-rw-accent/10" : "border-rw-border text-rw-text-secondary sm:bg-[#0f0f16] hover:bg-rw-card");
}
