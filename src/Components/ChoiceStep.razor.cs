/*
 * Builds one configurator step as a hand-written Blazor render tree. The layout has a header, a
 * tile list that can be preceded by variation chips, a detail pane for the current line, the
 * station summary column, and the standard-set and add-on blocks after them. OnParametersSet
 * derives the step definition, its copy, the selected option, the grid cells, their axes and the
 * resolved MIG model into private fields, which BuildRenderTree then only reads. Each choice is
 * expressed as a new StationSelection, made with WithOption or a `with` copy, and that same value
 * feeds both the link's Href and the click's Choose. Versions in the MIG branch are priced by
 * building a full station per model through the injected StationBuilder. Free text travels through
 * a GET form that replays the rest of the selection as hidden inputs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PribeVio.Configurator.Catalog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.Configurator.Components;

/// <summary>
/// A step that asks one question: a list of option tiles, a detail pane below
/// them that follows the selection, and the running station summary beside them.
/// Every interaction is a plain <c>&lt;a href&gt;</c> - a link that can be opened in
/// a new tab, bookmarked or shared - routed through <see cref="Choose"/> so the same
/// component also works in the static renderer, where navigation is the whole mechanism.
/// </summary>
public class ChoiceStep : StepComponentBase
{
    /// <summary>
    /// The step whose detail pane leads with the product heading and model code, and
    /// which closes with the standard set and its price.
    /// </summary>
    private const string SetBlockStep = "camera";

    /// <summary>
    /// The MIG model that Resolve returns for the current frame, letter and series. A version row
    /// counts as chosen only when its model is this very instance (reference equality), not merely
    /// an equal one.
    /// </summary>
    private OptionDefinition? _selectedOption;
    private MigModel? _selectedModel;

    /// <summary>
    /// These start as empty objects so every read in BuildRenderTree has a non-null value.
    /// OnParametersSet replaces all of them before each render.
    /// </summary>
    private StepDefinition _step = new();
    private StepCopy _stepCopy = new();
    private OptionCopy _selectedCopy = new();
    /// <summary>
    /// The option key shown as selected. It is the line's key, else the step default's key, else
    /// "". Matching against option keys is case-insensitive throughout.
    /// </summary>
    private string _selectedKey = "";
    /// <summary>
    /// The step's options flagged as grid cells. When this list is non-empty, those options appear
    /// only as axis chips and are left out of the tile list.
    /// </summary>
    private List<OptionDefinition> _gridCells = new();
    /// <summary>
    /// Built from _gridCells and _selectedKey by BuildAxes. It is empty exactly when _gridCells is
    /// empty.
    /// </summary>
    private List<Axis> _axes = new();

    /// <summary>
    /// Sequence numbers are fixed literals per call site, as Blazor's diffing expects, and repeat
    /// on each loop pass. A new element needs its own unused number rather than a computed one. The
    /// fragments built by Toggle and FacetToggle have their own builders, so their numbers do not
    /// collide with these.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ShowSummary
            ? "grid grid-cols-1 lg:grid-cols-[minmax(0,1fr)_360px] gap-8 items-start"
            : "grid grid-cols-1 gap-8 items-start");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "min-w-0");
        builder.OpenElement(4, "section");
        builder.AddAttribute(5, "data-choice-card", "1");
        builder.AddAttribute(6, "class", "sm:bg-rw-card sm:border sm:border-rw-border sm:rounded-xl sm:p-6");

        // Step header
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "flex items-center gap-3 pb-3.5 border-b border-rw-text-secondary sm:-mx-6 sm:px-6 sm:pb-4");
        // The step badge is static markup, so the number it shows does not follow StepKey.
        builder.AddMarkupContent(9, "<span class=\"grid place-items-center w-[26px] h-[26px] shrink-0 text-rw-accent text-xs font-bold leading-none sm:rounded-[3px] sm:bg-rw-accent/10\">1</span>\n          ");
        builder.OpenElement(10, "h2");
        builder.AddAttribute(11, "class", "text-xl font-bold tracking-[-0.2px] leading-tight text-rw-text");
        builder.AddContent(12, _stepCopy.RailLabel);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n\n    \n    ");

        // Option list
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "grid sm:grid-cols-2 gap-2.5 pt-5");
        builder.AddAttribute(16, "role", "list");
        // The chip block sits inside the list container and spans both columns on wider screens.
        // It is emitted only when the step has grid cells.
        if (_gridCells.Count > 0)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "data-camera-axes", "1");
            builder.AddAttribute(19, "class", "grid gap-4 sm:col-span-2");
            foreach (var axis in _axes)
            {
                builder.OpenElement(20, "div");
                if (!string.IsNullOrEmpty(axis.Label))
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
                    builder.AddContent(23, axis.Label);
                    builder.CloseElement();
                }
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "flex flex-wrap gap-2");
                builder.AddAttribute(26, "role", "group");
                // Blazor omits an attribute whose value is null, so an axis without a label gets
                // no aria-label at all rather than an empty one.
                builder.AddAttribute(27, "aria-label", string.IsNullOrEmpty(axis.Label) ? null : axis.Label);
                foreach (var value in axis.Values)
                {
                    // The grid cell that keeps the other axis's current value and takes this
                    // value. When it is null the chip gets no href, its click does nothing, and it
                    // is marked aria-disabled and faded.
                    var target = CellFor(axis.Name, value);
                    // Current comes from the selected grid cell. When the selection is not a grid
                    // cell, Current is null and no chip on that axis is marked current.
                    var isCurrent = string.Equals(axis.Current, value, System.StringComparison.OrdinalIgnoreCase);
                    builder.OpenElement(28, "a");
                    builder.AddAttribute(29, "data-axis", axis.Name);
                    builder.AddAttribute(30, "data-axis-value", value);
                    builder.AddAttribute(31, "href", target is null ? null : Href(Selection.WithOption(StepKey, target.Key)));
                    // A C# foreach variable is fresh on each pass, so each chip's handler captures
                    // its own target, not the last one in the loop.
                    builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        target is null ? Task.CompletedTask : Choose(Selection.WithOption(StepKey, target.Key))));
                    // When Interactive is true, the browser's own navigation is suppressed and the
                    // click handler calls Choose. When it is false, following the href is the only
                    // effect.
                    builder.AddEventPreventDefaultAttribute(33, "onclick", Interactive);
                    builder.AddAttribute(34, "aria-current", isCurrent ? "true" : null);
                    builder.AddAttribute(35, "aria-disabled", target is null ? "true" : null);
                    builder.AddAttribute(36, "class", "px-3 py-1.5 rounded-lg border text-sm transition-colors " +
                        (isCurrent
                            ? "border-rw-accent bg-rw-accent/[0.08] text-rw-accent font-semibold"
                            : target is null
                                ? "border-rw-border text-rw-text-muted opacity-40 pointer-events-none"
                                : "border-rw-border hover:border-rw-border-hover"));
                    builder.AddContent(37, AxisValueLabel(axis.Name, value));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // With no grid cells the filter passes every option. With grid cells, only the non-cell
        // options become tiles beside the chips.
        foreach (var option in _step.Options.Where(o => _gridCells.Count == 0 || !o.IsGridCell))
        {
            var isSelected = string.Equals(option.Key, _selectedKey, System.StringComparison.OrdinalIgnoreCase);
            var optionCopy = _stepCopy.OptionCopyFor(option.Key);
            // Preview prices this option as if it were chosen, once per tile on every render. A
            // null result falls back to AwaitingPrice with no amount below.
            var preview = Builder.Preview(StepKey, option.Key, Selection, Structure, Copy, Catalog);
            builder.OpenElement(38, "a");
            builder.AddAttribute(39, "role", "listitem");
            // The href and the click both use the selection with this option set for StepKey, so
            // opening the link in a new tab and clicking it lead to the same state.
            builder.AddAttribute(40, "href", Href(Selection.WithOption(StepKey, option.Key)));
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Choose(Selection.WithOption(StepKey, option.Key))));
            builder.AddEventPreventDefaultAttribute(42, "onclick", Interactive);
            builder.AddAttribute(43, "aria-current", isSelected ? "true" : null);
            builder.AddAttribute(44, "class", Tile(isSelected));
            if (isSelected)
            {
                // Both markers are aria-hidden; assistive technology learns the selection from
                // aria-current on the link instead.
                builder.AddMarkupContent(45, "<span data-selected-marker=\"1\" class=\"absolute left-0 top-2.5 bottom-2.5 w-0.5 bg-rw-accent\" aria-hidden=\"true\"></span>\n                    ");
                builder.AddMarkupContent(46, "<span class=\"absolute top-3 right-3.5 text-rw-accent\" aria-hidden=\"true\">&#10003;</span>");
            }
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "min-w-0 pr-6");
            builder.OpenElement(49, "h3");
            builder.AddAttribute(50, "class", "text-base font-semibold tracking-tight " + (isSelected ? "text-rw-accent" : ""));
            builder.AddContent(51, optionCopy.Name);
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n                    ");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "text-xs text-rw-text-muted mt-0.5");
            builder.AddContent(55, optionCopy.Sub);
            builder.CloseElement();
            // Tiles on the "machine" step carry no price; every other step shows a net-free price
            // tag per tile.
            if (StepKey != "machine")
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "mt-2 text-sm");
                builder.OpenComponent<PriceTag>(58);
                builder.AddComponentParameter(59, "Copy", Copy);
                builder.AddComponentParameter(60, "State", preview?.PriceState ?? LinePrice.AwaitingPrice);
                builder.AddComponentParameter(61, "Amount", preview?.Amount);
                builder.AddComponentParameter(62, "Currency", Selection.Currency);
                builder.AddComponentParameter(63, "Language", Language);
                builder.AddComponentParameter(64, "ShowNet", false);
                builder.AddComponentParameter(65, "Class", "font-mono text-rw-text-secondary");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(66, "\n\n    \n    ");

        // Detail pane
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "data-step-detail", "1");
        builder.AddAttribute(69, "class", "mt-5 pt-1 border-t border-rw-border sm:-mx-6 sm:px-6");
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "py-6");
        // The property pattern also covers a null Line, even though the parameter defaults to
        // null! elsewhere. The block is for small screens only (sm:hidden).
        if (Line is { HasImageSlot: true })
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "data-pane-photo-mobile", "1");
            builder.AddAttribute(74, "class", "sm:hidden mb-6");
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "flex items-center justify-center w-full h-40");
            if (Photo is not null)
            {
                // The photo's name argument is the product name, or the line title when the line
                // has no product.
                builder.AddContent(77, Photo(new ProductPhoto(Line.HeroImagePath, Line.Product?.Name ?? Line.Title, "w-full h-full")));
            }
            else
            {
                builder.AddMarkupContent(78, "<div data-image-placeholder=\"1\" aria-hidden=\"true\" class=\"rounded-lg bg-rw-dark-tertiary shrink-0 w-full h-full\"></div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(79, "\n                    ");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "h-8 flex items-center justify-center font-mono text-sm font-semibold text-rw-text");
            // On the set-block step the line's price is shown in the standard-set block after the
            // grid instead, so it is left out here.
            if (StepKey != SetBlockStep)
            {
                builder.OpenComponent<PriceTag>(82);
                builder.AddComponentParameter(83, "Copy", Copy);
                builder.AddComponentParameter(84, "State", Line.PriceState);
                builder.AddComponentParameter(85, "Amount", Line.Amount);
                builder.AddComponentParameter(86, "Currency", Selection.Currency);
                builder.AddComponentParameter(87, "Language", Language);
                builder.AddComponentParameter(88, "Class", "font-mono");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // The heading and model code replace the title only on the set-block step and only when
        // the heading is non-empty. A set-block step with an empty heading falls through to the
        // title branch below.
        if (StepKey == SetBlockStep && Line?.ProductHeading is { Length: > 0 } heading)
        {
            builder.OpenElement(89, "h3");
            builder.AddAttribute(90, "class", "text-lg font-bold tracking-tight");
            builder.AddContent(91, heading);
            builder.CloseElement();
            if (Line.ProductModelCode is { Length: > 0 } modelCode)
            {
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "data-model-code", "1");
                builder.AddAttribute(94, "class", "font-mono text-sm text-rw-text-muted tracking-[0.06em] mb-1");
                builder.AddContent(95, modelCode);
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(96, "h3");
            builder.AddAttribute(97, "class", "text-lg font-bold tracking-tight mb-1");
            // With no line, the heading falls back to the selected option's copy name.
            builder.AddContent(98, Line?.Title ?? _selectedCopy.Name);
            builder.CloseElement();
        }

        // Lead time is skipped on the set-block step for the same reason as the price: the
        // standard-set block shows it.
        if (StepKey != SetBlockStep)
        {
            builder.OpenComponent<LeadTimeTag>(99);
            builder.AddComponentParameter(100, "Copy", Copy);
            builder.AddComponentParameter(101, "LeadTime", Line?.LeadTime);
            builder.AddComponentParameter(102, "Class", "block text-xs text-rw-text-muted mb-3");
            builder.AddComponentParameter(103, "ValueClass", "font-mono text-rw-text-secondary");
            builder.CloseComponent();
        }

        if (Line?.Lead is { Length: > 0 } lead)
        {
            builder.OpenElement(104, "p");
            builder.AddAttribute(105, "class", "text-rw-text-secondary text-base mb-6");
            // The lead passes through CopyMarkup.ToHtml and is wrapped in MarkupString, so its
            // result is inserted as HTML without Blazor's escaping.
            builder.AddContent(106, new MarkupString(CopyMarkup.ToHtml(lead)));
            builder.CloseElement();
        }

        // The selected option's resolver chooses the extra controls. "mig" gets material and
        // current facets, the version list and the torch chooser; "tig" gets the frame question;
        // any other value gets neither.
        if (_selectedOption?.Resolver == "mig")
        {
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "mb-6");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "data-facet-toggles", "1");
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "text-xs uppercase tracking-[0.08em] text-rw-text-muted mb-2");
            builder.AddContent(113, Copy.Mig.MaterialsFacetTitle);
            builder.CloseElement();
            builder.AddMarkupContent(114, "\n                        ");
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "flex flex-wrap gap-2");
            // The first two material chips both set Aluminium to false and always render pressed.
            // The third flips Aluminium and is pressed only when it is true. With Aluminium false,
            // chips 0 and 1 show pressed, and clicking chip 2 yields Aluminium true; from there,
            // chip 0 or 1 sets it back to false.
            builder.AddContent(117, FacetToggle(Copy.Mig.MaterialChip(0), Selection with { Aluminium = false }, true));
            builder.AddMarkupContent(118, "\n                            ");
            builder.AddContent(119, FacetToggle(Copy.Mig.MaterialChip(1), Selection with { Aluminium = false }, true));
            builder.AddMarkupContent(120, "\n                            ");
            builder.AddContent(121, FacetToggle(Copy.Mig.MaterialChip(2), Selection with { Aluminium = !Selection.Aluminium }, Selection.Aluminium));
            builder.CloseElement();
            if (!string.IsNullOrEmpty(Copy.Mig.Material.Note))
            {
                builder.OpenElement(122, "p");
                builder.AddAttribute(123, "class", "text-xs text-rw-text-muted mt-2 leading-relaxed");
                builder.AddContent(124, Copy.Mig.Material.Note);
                builder.CloseElement();
            }
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "text-xs uppercase tracking-[0.08em] text-rw-text-muted mt-5 mb-2");
            builder.AddContent(127, Copy.Mig.CurrentFacetTitle);
            builder.CloseElement();
            builder.AddMarkupContent(128, "\n                        ");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "flex flex-wrap gap-2");
            foreach (var frame in Structure.Resolvers.Mig.Frames)
            {
                // Each frame f of the resolver renders as "f A" and is pressed when
                // Selection.MigFrame equals f. Unlike the TIG toggles, the target comes from
                // WithMigFrame, which is also given the structure.
                builder.AddContent(131, FacetToggle($"{frame} A", Selection.WithMigFrame(frame, Structure), Selection.MigFrame == frame));
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(132, "\n\n                    ");

            builder.OpenElement(133, "fieldset");
            builder.AddAttribute(134, "data-model-list", "1");
            builder.AddAttribute(135, "class", "mt-5 mb-4 last:mb-0");
            builder.OpenElement(136, "legend");
            builder.AddAttribute(137, "id", "mig-versions");
            builder.AddAttribute(138, "class", "block text-xs uppercase tracking-[0.08em] text-rw-text-muted mb-2");
            builder.AddContent(139, Copy.Mig.VersionsTitle);
            builder.CloseElement();
            builder.AddMarkupContent(140, "\n\n\n                        ");
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "role", "radiogroup");
            builder.AddAttribute(143, "aria-labelledby", "mig-versions");
            builder.AddAttribute(144, "class", "grid gap-5");
            // Letters come from LettersFor, depending only on the aluminium facet; each letter
            // becomes one labelled group of versions.
            foreach (var letter in MigResolver.LettersFor(Selection.Aluminium))
            {
                var rows = ModelRows(letter);
                var offeredHere = Structure.Resolvers.Mig.Offers(Selection.MigFrame, letter);
                // A letter is skipped only when it has no rows and is offered at this frame. A
                // letter not offered here still shows its heading and the unavailable note, even
                // with zero rows, so the reason stays visible.
                if (rows.Count == 0 && offeredHere)
                {
                    continue;
                }

                // The lowercased letter makes a stable id for aria-labelledby. If LettersFor
                // returned two letters differing only by case, the ids would repeat.
                var groupId = "mig-letter-" + letter.ToLowerInvariant();
                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "role", "group");
                builder.AddAttribute(147, "aria-labelledby", groupId);
                builder.AddAttribute(148, "data-letter-group", letter);
                builder.AddAttribute(149, "aria-disabled", offeredHere ? null : "true");
                builder.OpenElement(150, "h4");
                builder.AddAttribute(151, "id", groupId);
                builder.AddAttribute(152, "class", "text-sm font-bold text-rw-text leading-snug");
                builder.AddContent(153, Copy.Mig.LetterMeaning(letter));
                builder.CloseElement();
                if (!offeredHere && Copy.Mig.NoPulseAtFrame is { Length: > 0 } unavailable)
                {
                    builder.OpenElement(154, "p");
                    builder.AddAttribute(155, "data-letter-unavailable", letter);
                    builder.AddAttribute(156, "class", "text-xs text-rw-text-secondary mt-1 leading-relaxed");
                    // NoPulseAtFrame is a composite format string; the current frame is put in its
                    // first placeholder with invariant culture.
                    builder.AddContent(157, string.Format(System.Globalization.CultureInfo.InvariantCulture, unavailable, Selection.MigFrame));
                    builder.CloseElement();
                }
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "grid gap-2 mt-2");
                foreach (var row in rows)
                {
                    var isChosen = ReferenceEquals(row.Model, _selectedModel);
                    builder.OpenElement(160, "a");
                    builder.AddAttribute(161, "role", "radio");
                    builder.AddAttribute(162, "aria-checked", isChosen ? "true" : "false");
                    // Rows of a letter not offered at this frame get no href and a no-op click.
                    // They stay visible but faded and aria-disabled.
                    builder.AddAttribute(163, "href", offeredHere ? Href(row.Target) : null);
                    builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        offeredHere ? Choose(row.Target) : Task.CompletedTask));
                    builder.AddEventPreventDefaultAttribute(165, "onclick", Interactive);
                    builder.AddAttribute(166, "aria-disabled", offeredHere ? null : "true");
                    builder.AddAttribute(167, "class", "relative flex gap-3 items-start py-2.5 pl-3 transition-colors " + (offeredHere ? "" : "opacity-40 pointer-events-none"));
                    if (isChosen)
                    {
                        builder.AddMarkupContent(168, "<span data-selected-marker=\"1\" class=\"absolute left-0 top-1.5 bottom-1.5 w-0.5 bg-rw-accent\" aria-hidden=\"true\"></span>");
                    }
                    builder.OpenElement(169, "span");
                    builder.AddAttribute(170, "class", "min-w-0 flex-1");
                    builder.OpenElement(171, "span");
                    builder.AddAttribute(172, "class", "block text-sm font-semibold " + (isChosen ? "text-rw-accent" : ""));
                    builder.AddContent(173, row.Title);
                    builder.CloseElement();
                    // Duty is looked up in this row's own priced line, so it reflects the model
                    // the row would select, not the current one.
                    var duty = DutyOf(row.Line);
                    if (duty is not null)
                    {
                        builder.OpenElement(174, "span");
                        builder.AddAttribute(175, "data-model-duty", "1");
                        builder.AddAttribute(176, "class", "block text-xs text-rw-text-muted leading-relaxed");
                        builder.AddContent(177, duty);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(178, "\n                                                ");
                    builder.OpenElement(179, "span");
                    builder.AddAttribute(180, "class", "shrink-0 text-right");
                    builder.OpenComponent<PriceTag>(181);
                    builder.AddComponentParameter(182, "Copy", Copy);
                    builder.AddComponentParameter(183, "State", row.Line?.PriceState ?? LinePrice.AwaitingPrice);
                    builder.AddComponentParameter(184, "Amount", row.Line?.Amount);
                    builder.AddComponentParameter(185, "Currency", Selection.Currency);
                    builder.AddComponentParameter(186, "Language", Language);
                    builder.AddComponentParameter(187, "ShowNet", false);
                    builder.AddComponentParameter(188, "Class", "font-mono text-xs text-rw-text-secondary");
                    builder.CloseComponent();
                    // The ask-for-price text sits inside the row's link as a hint; clicking it
                    // selects the version like the rest of the row.
                    if ((row.Line?.IsPriceGap ?? false) && !string.IsNullOrEmpty(Copy.Labels.AskForPriceCta))
                    {
                        builder.OpenElement(189, "span");
                        builder.AddAttribute(190, "class", "mt-1 block text-xs text-rw-accent");
                        builder.AddContent(191, Copy.Labels.AskForPriceCta);
                        builder.AddContent(192, " →");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (Copy.Mig.LetterNote(letter) is { Length: > 0 } letterNote)
                {
                    builder.OpenElement(193, "p");
                    builder.AddAttribute(194, "class", "text-xs text-rw-text-muted mt-2 leading-relaxed");
                    builder.AddContent(195, letterNote);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            if (!string.IsNullOrEmpty(Copy.Mig.Frame.Note))
            {
                builder.OpenElement(196, "p");
                builder.AddAttribute(197, "class", "text-xs text-rw-text-muted mt-2 leading-relaxed");
                builder.AddContent(198, Copy.Mig.Frame.Note);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(199, "\n\n                    ");

            // The chooser receives the quote's first torch line, which is null when there is no
            // quote or no torch line. It also gets the same selection, path and callbacks this
            // step uses.
            builder.OpenComponent<TorchChooser>(200);
            builder.AddComponentParameter(201, "Copy", Copy);
            builder.AddComponentParameter(202, "Line", Quote?.Lines.FirstOrDefault(l => l.IsTorch));
            builder.AddComponentParameter(203, "Selection", Selection);
            builder.AddComponentParameter(204, "Path", Path);
            builder.AddComponentParameter(205, "Currency", Selection.Currency);
            builder.AddComponentParameter(206, "Language", Language);
            builder.AddComponentParameter(207, "HrefFor", HrefFor);
            builder.AddComponentParameter(208, "OnChange", EventCallback.Factory.Create<StationSelection>(this, OnChange));
            builder.AddComponentParameter(209, "Structure", Structure);
            builder.CloseComponent();
            // The frame consequence is shown only when the line carries a resolution with a
            // non-empty consequence text, prefixed by its frame as "f A".
            if (Line?.Resolution is { } migResolution && migResolution.FrameConsequence.Length > 0)
            {
                builder.OpenElement(210, "p");
                builder.AddAttribute(211, "class", "text-xs text-rw-text-secondary mt-3 leading-relaxed");
                builder.OpenElement(212, "span");
                builder.AddAttribute(213, "class", "font-mono text-rw-text");
                builder.AddContent(214, migResolution.Frame);
                builder.AddContent(215, " A");
                builder.CloseElement();
                builder.AddMarkupContent(216, " — ");
                builder.AddContent(217, migResolution.FrameConsequence);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(Copy.Mig.OverrideHint))
            {
                builder.OpenElement(218, "p");
                builder.AddAttribute(219, "class", "text-xs text-rw-text-muted mt-3 leading-relaxed");
                builder.AddContent(220, Copy.Mig.OverrideHint);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (_selectedOption?.Resolver == "tig")
        {
            builder.OpenElement(221, "div");
            builder.AddAttribute(222, "class", "mb-6");
            // The toggles are built as a fragment and passed as the Question's ChildContent. Their
            // sequence number 227 belongs to that fragment's own builder.
            RenderFragment frameToggles = child =>
            {
                foreach (var frame in Structure.Resolvers.Tig.Frames)
                {
                    // A TIG frame change is a plain `with` copy setting only TigFrame.
                    child.AddContent(227, Toggle($"{frame} A", Selection with { TigFrame = frame }, Selection.TigFrame == frame));
                }
            };
            builder.OpenComponent<Question>(223);
            builder.AddComponentParameter(224, "Label", Copy.Tig.Frame.Label);
            builder.AddComponentParameter(225, "Note", Copy.Tig.Frame.Note);
            builder.AddAttribute(226, "ChildContent", frameToggles);
            builder.CloseComponent();
            if (Line?.Resolution is { } tigResolution && tigResolution.FrameConsequence.Length > 0)
            {
                builder.OpenElement(228, "p");
                builder.AddAttribute(229, "class", "text-xs text-rw-text-secondary mt-3 leading-relaxed");
                builder.OpenElement(230, "span");
                builder.AddAttribute(231, "class", "font-mono text-rw-text");
                builder.AddContent(232, tigResolution.Frame);
                builder.AddContent(233, " A");
                builder.CloseElement();
                builder.AddMarkupContent(234, " — ");
                builder.AddContent(235, tigResolution.FrameConsequence);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // A price gap shows a note whose explanation depends on the line product's role, which may
        // be null. The enquiry fragment is added only when there is a quote, an AskForPrice
        // fragment and a non-empty CTA text.
        if (Line?.IsPriceGap ?? false)
        {
            builder.OpenElement(236, "div");
            builder.AddAttribute(237, "class", "border-l-2 border-l-rw-accent/60 pl-3 py-2 mb-5");
            builder.OpenElement(238, "h3");
            builder.AddAttribute(239, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
            builder.AddContent(240, Copy.Labels.AwaitingPrice);
            builder.CloseElement();
            builder.AddMarkupContent(241, "\n                    ");
            builder.OpenElement(242, "p");
            builder.AddAttribute(243, "class", "text-sm text-rw-text-secondary leading-relaxed");
            builder.AddContent(244, Copy.Labels.AwaitingPriceExplanationFor(Line?.Product?.Role));
            builder.CloseElement();
            if (Quote is not null && AskForPrice is not null && !string.IsNullOrEmpty(Copy.Labels.AskForPriceCta))
            {
                builder.AddContent(245, AskForPrice(Quote));
            }
            builder.CloseElement();
        }

        if (Line?.IsCurrencyGap ?? false)
        {
            builder.OpenElement(246, "div");
            builder.AddAttribute(247, "class", "border-l-2 border-l-rw-border pl-3 py-2 mb-5");
            builder.OpenElement(248, "h3");
            builder.AddAttribute(249, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
            builder.AddContent(250, Copy.Labels.NotInThisCurrency);
            builder.CloseElement();
            builder.AddMarkupContent(251, "\n                    ");
            builder.OpenElement(252, "p");
            builder.AddAttribute(253, "class", "text-sm text-rw-text-secondary leading-relaxed");
            // Line is dereferenced without ?. here; that holds because this branch runs only when
            // Line?.IsCurrencyGap is true.
            builder.AddContent(254, Copy.Labels.NotInThisCurrencyExplanationFor(Line.PricedInCurrencies));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The integration question key chooses the flag: "cobot_new" drives CobotIsCustom, and any
        // other non-empty key drives MachineIsCustom.
        var integration = _selectedOption?.IntegrationQuestion;
        if (!string.IsNullOrEmpty(integration))
        {
            var isCobot = integration == "cobot_new";
            var isCustom = isCobot ? Selection.CobotIsCustom : Selection.MachineIsCustom;
            var known = isCobot ? Selection with { CobotIsCustom = false } : Selection with { MachineIsCustom = false };
            var custom = isCobot ? Selection with { CobotIsCustom = true } : Selection with { MachineIsCustom = true };
            RenderFragment answers = child =>
            {
                // Answer 0 clears the flag and shows pressed when the flag is false; answer 1 sets
                // it and shows pressed when it is true. Exactly one of the two is pressed at any
                // time.
                child.AddContent(261, Toggle(_selectedCopy.IntegrationAnswer(0), known, !isCustom));
                child.AddMarkupContent(262, "\n                        ");
                child.AddContent(263, Toggle(_selectedCopy.IntegrationAnswer(1), custom, isCustom));
            };
            builder.OpenElement(255, "div");
            builder.AddAttribute(256, "class", "mb-6");
            builder.OpenComponent<Question>(257);
            builder.AddComponentParameter(258, "Label", _selectedCopy.IntegrationLabel);
            builder.AddComponentParameter(259, "Note", _selectedCopy.IntegrationNote);
            builder.AddAttribute(260, "ChildContent", answers);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // When Interactive is false, submitting sends a GET to Path with the hidden fields plus
        // this input as the query. When it is true, the submit is prevented and the value reaches
        // the selection through the input's onchange and ChooseField.
        var freeTextKey = _selectedOption?.FreeText;
        if (!string.IsNullOrEmpty(freeTextKey))
        {
            builder.OpenElement(264, "form");
            builder.AddAttribute(265, "method", "get");
            builder.AddAttribute(266, "action", Path);
            builder.AddAttribute(267, "class", "mb-6");
            builder.AddEventPreventDefaultAttribute(268, "onsubmit", Interactive);
            // The free-text key is left out of the hidden fields, so the submitted query carries
            // that parameter once, from the visible input below.
            foreach (var field in HiddenFields(freeTextKey))
            {
                builder.OpenElement(269, "input");
                builder.AddAttribute(270, "type", "hidden");
                builder.AddAttribute(271, "name", field.Key);
                builder.AddAttribute(272, "value", field.Value);
                builder.CloseElement();
            }
            builder.OpenElement(273, "label");
            // The label's for, the input's id and its name are all the free-text key, which ties
            // the label to the input and names the query parameter.
            builder.AddAttribute(274, "for", freeTextKey);
            builder.AddAttribute(275, "class", "block text-sm font-semibold mb-2");
            builder.AddContent(276, _selectedCopy.FreeTextLabel);
            builder.CloseElement();
            builder.AddMarkupContent(277, "\n                    ");
            builder.OpenElement(278, "div");
            builder.AddAttribute(279, "class", "flex flex-wrap gap-2");
            builder.OpenElement(280, "input");
            builder.AddAttribute(281, "id", freeTextKey);
            builder.AddAttribute(282, "name", freeTextKey);
            builder.AddAttribute(283, "type", "text");
            builder.AddAttribute(284, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                ChooseField(freeTextKey, e.Value?.ToString(), Structure, Language)));
            // The browser caps typing at StationSelection.MaxFreeTextLength characters.
            builder.AddAttribute(285, "maxlength", StationSelection.MaxFreeTextLength);
            // The stored value is pre-filled from the line; when it is null the value attribute is
            // omitted and the placeholder shows.
            builder.AddAttribute(286, "value", Line?.FreeTextValue);
            builder.AddAttribute(287, "placeholder", _selectedCopy.FreeTextPlaceholder);
            builder.AddAttribute(288, "class", "flex-1 min-w-[220px] rounded-lg border border-rw-border bg-rw-dark px-3.5 py-2.5 font-mono text-sm text-rw-text placeholder:text-rw-text-muted focus:outline-none focus:border-rw-accent");
            builder.CloseElement();
            builder.AddMarkupContent(289, "\n                        ");
            builder.OpenElement(290, "button");
            builder.AddAttribute(291, "type", "submit");
            builder.AddAttribute(292, "class", "px-4 py-2.5 rounded-lg border border-rw-border text-sm font-semibold text-rw-text hover:border-rw-accent hover:text-rw-accent transition-colors");
            builder.AddContent(293, _selectedCopy.FreeTextSubmit);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(294, "\n                    ");
            builder.OpenElement(295, "p");
            builder.AddAttribute(296, "class", "text-xs text-rw-text-muted mt-2.5 leading-relaxed");
            builder.AddContent(297, _selectedCopy.FreeTextNote);
            builder.CloseElement();
            // The required note appears only when the line reports that required free text is
            // missing.
            if (Line?.MissingRequiredFreeText ?? false)
            {
                builder.OpenElement(298, "p");
                builder.AddAttribute(299, "data-required-input", "1");
                builder.AddAttribute(300, "class", "text-xs text-rw-accent font-semibold mt-2 leading-relaxed");
                builder.AddContent(301, _selectedCopy.FreeTextRequiredNote);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenComponent<SpecTable>(302);
        // Without a line the main table gets an empty row set. Each companion below gets its own
        // table, with its own title and no untranslated note.
        builder.AddComponentParameter(303, "Rows", Line?.Specs ?? System.Array.Empty<SpecRow>());
        builder.AddComponentParameter(304, "Title", Copy.Labels.Specification);
        builder.AddComponentParameter(305, "ExplainLabel", Copy.Labels.ExplainProperty);
        builder.AddComponentParameter(306, "UntranslatedIn", UntranslatedIn);
        builder.AddComponentParameter(307, "UntranslatedNote", Copy.Labels.UntranslatedShort);
        builder.AddComponentParameter(308, "LabelsNote", Copy.Labels.LabelsUntranslatedShort);
        builder.CloseComponent();
        foreach (var companion in Line?.Companions ?? System.Array.Empty<CompanionSpec>())
        {
            builder.OpenComponent<SpecTable>(309);
            builder.AddComponentParameter(310, "Rows", companion.Specs);
            builder.AddComponentParameter(311, "Title", companion.Title);
            builder.AddComponentParameter(312, "ExplainLabel", Copy.Labels.ExplainProperty);
            builder.AddComponentParameter(313, "UntranslatedIn", UntranslatedIn);
            builder.AddComponentParameter(314, "LabelsNote", Copy.Labels.LabelsUntranslatedShort);
            builder.CloseComponent();
        }

        // The robot-support note shows when its copy is non-empty and either this is the "cobot"
        // step or the line's description had a robot claim stripped. Like the lead, it is inserted
        // as unescaped HTML.
        if (!string.IsNullOrEmpty(Copy.RobotSupport)
            && (StepKey == "cobot" || (Line?.Description?.RobotClaimStripped ?? false)))
        {
            builder.OpenElement(315, "div");
            builder.AddAttribute(316, "class", "mt-6 border-l-2 border-l-rw-teal/60 pl-3 py-1");
            builder.OpenElement(317, "p");
            builder.AddAttribute(318, "class", "text-sm text-rw-text-secondary leading-relaxed");
            builder.AddContent(319, new MarkupString(CopyMarkup.ToHtml(Copy.RobotSupport)));
            builder.CloseElement();
            builder.CloseElement();
        }
        // These four closes end, in order, the pane's inner padding div, the detail pane, the
        // section, and the left column. The summary therefore lands in the grid's second column.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The summary column is rendered only when there is a quote and the summary is enabled.
        // The two-column grid at the top depends only on ShowSummary.
        if (Quote is not null && ShowSummary)
        {
            builder.OpenComponent<StationSummary>(320);
            builder.AddComponentParameter(321, "Quote", Quote);
            builder.AddComponentParameter(322, "Copy", Copy);
            builder.AddComponentParameter(323, "Language", Language);
            builder.CloseComponent();
        }
        // Closes the outer grid; everything after this spans the full width below both columns.
        builder.CloseElement();

        // The standard-set block shows the set-block line's own price and lead time. Its items
        // come from the copy, each as a title and a note.
        if (StepKey == SetBlockStep)
        {
            builder.OpenElement(324, "div");
            builder.AddAttribute(325, "data-standard-set", "1");
            builder.AddAttribute(326, "class", "mt-8 py-4");
            builder.OpenElement(327, "div");
            builder.AddAttribute(328, "class", "flex flex-wrap items-baseline justify-between gap-x-6 gap-y-1 mb-3");
            builder.OpenElement(329, "h3");
            builder.AddAttribute(330, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted");
            builder.AddContent(331, Copy.StandardSet.Title);
            builder.CloseElement();
            builder.AddMarkupContent(332, "\n            ");
            builder.OpenElement(333, "span");
            builder.AddAttribute(334, "data-standard-set-price", "1");
            builder.OpenComponent<PriceTag>(335);
            builder.AddComponentParameter(336, "Copy", Copy);
            builder.AddComponentParameter(337, "State", Line?.PriceState ?? LinePrice.AwaitingPrice);
            builder.AddComponentParameter(338, "Amount", Line?.Amount);
            builder.AddComponentParameter(339, "Currency", Selection.Currency);
            builder.AddComponentParameter(340, "Language", Language);
            builder.AddComponentParameter(341, "Class", "font-mono text-lg font-semibold text-rw-text");
            builder.CloseComponent();
            builder.AddMarkupContent(342, "\n                ");
            builder.OpenComponent<LeadTimeTag>(343);
            builder.AddComponentParameter(344, "Copy", Copy);
            builder.AddComponentParameter(345, "LeadTime", Line?.LeadTime);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            if (Copy.StandardSet.ContentsLabel is { Length: > 0 } contentsLabel)
            {
                builder.OpenElement(346, "p");
                builder.AddAttribute(347, "data-standard-set-contents-label", "1");
                builder.AddAttribute(348, "class", "mb-2.5 text-xs uppercase tracking-[0.1em] font-semibold text-rw-text-muted");
                builder.AddContent(349, contentsLabel);
                builder.CloseElement();
            }
            builder.OpenElement(350, "div");
            builder.AddAttribute(351, "data-standard-set-contents", "1");
            builder.AddAttribute(352, "class", "flex flex-wrap gap-x-8 gap-y-3");
            foreach (var item in Copy.StandardSet.Items)
            {
                builder.OpenElement(353, "div");
                builder.AddAttribute(354, "class", "text-sm");
                builder.OpenElement(355, "strong");
                builder.AddAttribute(356, "class", "block font-semibold");
                builder.AddContent(357, item.Title);
                builder.CloseElement();
                builder.AddMarkupContent(358, "\n                    ");
                builder.OpenElement(359, "span");
                builder.AddAttribute(360, "class", "text-xs text-rw-text-muted");
                builder.AddContent(361, item.Note);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            // When the set-block step is also the add-on step and the quote offers a recurring
            // choice, the add-on renders inside the standard set.
            if (StepKey == AddonStep && Quote?.RecurringOffered is not null)
            {
                builder.AddContent(362, Addon);
            }
            builder.CloseElement();
        }

        // The fine-tuning note belongs to the add-on step and renders whether or not an add-on
        // control appears.
        if (StepKey == AddonStep && Copy.FineTuning is { Length: > 0 } fineTuning)
        {
            builder.OpenElement(363, "div");
            builder.AddAttribute(364, "data-fine-tuning", "1");
            builder.AddAttribute(365, "class", "py-3 border-t border-rw-border");
            builder.OpenElement(366, "p");
            builder.AddAttribute(367, "class", "text-xs text-rw-text-secondary leading-relaxed max-w-[70ch]");
            builder.AddContent(368, fineTuning);
            builder.CloseElement();
            builder.CloseElement();
        }

        // This is the mirror of the check inside the standard set. The StepKey != SetBlockStep
        // guard keeps Addon from rendering twice when the set-block step is the add-on step.
        if (StepKey != SetBlockStep && StepKey == AddonStep && Quote?.RecurringOffered is not null)
        {
            builder.AddContent(369, Addon);
        }
    }

    /// <summary>
    /// The order matters. The selected option and its copy need _selectedKey, and BuildAxes reads
    /// both _gridCells and _selectedKey, so those must be set first. An unknown StepKey yields an
    /// empty StepDefinition, and the derived fields come out empty too.
    /// </summary>
    protected override void OnParametersSet()
    {
        _step = Structure.Step(StepKey) ?? new StepDefinition();
        _stepCopy = Copy.StepCopyFor(StepKey);
        _selectedKey = Line?.OptionKey ?? _step.Default?.Key ?? "";
        _selectedOption = _step.Option(_selectedKey);
        _selectedCopy = _stepCopy.OptionCopyFor(_selectedKey);
        _gridCells = _step.Options.Where(o => o.IsGridCell).ToList();
        _axes = BuildAxes();
        // The letter is derived from the aluminium and pulse facets, then resolved with the
        // current frame and series. The result may match no row if it is a different instance from
        // the listed models.
        _selectedModel = Structure.Resolvers.Mig.Resolve(
            Selection.MigFrame, MigResolver.Letter(Selection.Aluminium, Selection.Pulse), Selection.MigSeries);
    }

    /// <summary>
    /// One letter's versions: every MIG model the structure lists for that letter at
    /// the selected frame, each priced as its own selection.
    /// </summary>
    private List<ModelRow> ModelRows(string letter)
    {
        // The letter fixes the aluminium and pulse values a row's target should carry; the current
        // pulse is passed in as well.
        var (aluminium, pulse) = MigResolver.FacetsFor(letter, Selection.Pulse);

        var rows = new List<ModelRow>();
        // Only the letter's models at the currently selected frame become rows, so changing the
        // frame changes the list.
        foreach (var model in Structure.Resolvers.Mig.ModelsForLetter(letter)
                     .Where(m => m.Frame == Selection.MigFrame))
        {
            // Each target keeps the rest of the selection and sets the letter's facets plus the
            // model's own frame and series.
            var target = Selection with
            {
                Aluminium = aluminium, Pulse = pulse, MigFrame = model.Frame, MigSeries = model.Series,
            };
            // Each row builds a whole station and keeps only this step's line, which may be null.
            // That is one full build per listed model on every render. Rows priced 900, none and
            // 700 sort as 700, 900, then the unpriced one.
            rows.Add(new ModelRow(model, target, Builder.Build(target, Structure, Copy, Catalog).Line(StepKey)));
        }
        // Cheapest version of the letter first; a model without an amount sorts last.
        return rows.OrderBy(r => r.Line?.Amount is null)
            .ThenBy(r => r.Line?.Amount ?? -1)
            .ToList();
    }

    /// <summary>
    /// The version's duty - the value of the resolver's duty feature in the line's
    /// spec table - or nothing where there is none.
    /// </summary>
    private string? DutyOf(StationLine? line) =>
        Structure.Resolvers.Mig.DutyFeature is { Length: > 0 } key
            ? line?.Specs.FirstOrDefault(s => string.Equals(s.Key, key, System.StringComparison.OrdinalIgnoreCase))?.Display
            : null;

    /// <summary>
    /// The picker's variation axes, optic and length, each with the distinct values
    /// the grid cells offer. Empty where the step has no grid cells, so the template
    /// falls back to the single option list.
    /// </summary>
    private List<Axis> BuildAxes()
    {
        // No grid cells means no axes, and the tile list shows every option.
        if (_gridCells.Count == 0)
        {
            return new List<Axis>();
        }

        // This is null when the selected option is not a grid cell, which leaves both axes without
        // a current value.
        var selected = _gridCells.FirstOrDefault(o => string.Equals(o.Key, _selectedKey, System.StringComparison.OrdinalIgnoreCase));

        // Positional init: Name, Label, Values, Current.
        return
        [
            new Axis("optic", _stepCopy.AxisLabel("optic"), Distinct(o => o.Optic), selected?.Optic),
            new Axis("length", _stepCopy.AxisLabel("length"), Distinct(o => o.Length), selected?.Length),
        ];
    }

    /// <summary>
    /// Null and empty values are dropped, and duplicates are merged case-insensitively, keeping the
    /// first spelling in cell order. For example, "Wide", "wide", "" and null give just ["Wide"].
    /// </summary>
    private List<string> Distinct(System.Func<OptionDefinition, string?> pick) =>
        _gridCells.Select(pick).Where(v => !string.IsNullOrEmpty(v))
            .Select(v => v!).Distinct(System.StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Flipping one axis keeps the other's current value and drops you on the
    /// variation with that combination; <c>null</c> where none exists, and the option
    /// renders as a dead link rather than an invented cell.
    /// </summary>
    private OptionDefinition? CellFor(string axis, string value)
    {
        // Both the fixed axis value and the candidate are matched case-insensitively. With cells
        // (A,short), (A,long) and (B,short) and current (A,long), the length chip "short" finds
        // (A,short), while the optic chip "B" looks for (B,long) and gets null.
        var current = _gridCells.FirstOrDefault(o => string.Equals(o.Key, _selectedKey, System.StringComparison.OrdinalIgnoreCase));
        var optic = axis == "optic" ? value : current?.Optic;
        // When no grid cell is selected, the other axis is null here. string.Equals(null, null) is
        // true, so only cells that also lack that axis can match.
        var length = axis == "length" ? value : current?.Length;

        return _gridCells.FirstOrDefault(o =>
            string.Equals(o.Optic, optic, System.StringComparison.OrdinalIgnoreCase)
            && string.Equals(o.Length, length, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The chip's label from the step copy, or the raw value where the copy has none.</summary>
    private string AxisValueLabel(string axis, string value) => _stepCopy.AxisValueLabel(axis, value) ?? value;

    /// <summary>
    /// Borders and rounded corners apply from the small breakpoint up; on narrow screens tiles are
    /// separated by padding alone.
    /// </summary>
    private static string Tile(bool selected) =>
        "relative block text-left pl-3 py-3 transition-colors duration-150 sm:border sm:rounded-[3px] " +
        "sm:pl-[15px] sm:pr-[15px] sm:py-[13px] hover:border-rw-border-hover " +
        "focus-visible:outline focus-visible:outline-2 focus-visible:outline-offset-2 focus-visible:outline-rw-accent " +
        (selected ? "border-rw-accent text-rw-text bg-rw-accent/10" : "border-rw-border text-rw-text-secondary sm:bg-[#0f0f16] hover:bg-rw-card");

    /// <summary>
    /// A two-state link whose href and click share one target. Unlike aria-current elsewhere,
    /// aria-pressed is always present as "true" or "false".
    /// </summary>
    private RenderFragment Toggle(string label, StationSelection target, bool on) => builder =>
    {
        builder.OpenElement(370, "a");
        builder.AddAttribute(371, "href", Href(target));
        builder.AddAttribute(372, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(target)));
        builder.AddEventPreventDefaultAttribute(373, "onclick", Interactive);
        builder.AddAttribute(374, "aria-pressed", on ? "true" : "false");
        builder.AddAttribute(375, "class", "px-3.5 py-2 rounded-lg border text-sm transition-colors " + (on ? "border-rw-accent text-rw-accent" : "border-rw-border text-rw-text-secondary hover:border-rw-border-hover hover:text-rw-text"));
        builder.AddContent(376, label);
        builder.CloseElement();
    };

    /// <summary>
    /// A facet toggle: the same link and pressed semantics as <see cref="Toggle"/>,
    /// lit as a solid accent pill when pressed so the facets read differently from
    /// plain toggles.
    /// </summary>
    private RenderFragment FacetToggle(string label, StationSelection target, bool on) => builder =>
    {
        builder.OpenElement(377, "a");
        builder.AddAttribute(378, "href", Href(target));
        builder.AddAttribute(379, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(target)));
        builder.AddEventPreventDefaultAttribute(380, "onclick", Interactive);
        builder.AddAttribute(381, "aria-pressed", on ? "true" : "false");
        builder.AddAttribute(382, "class", "px-3.5 py-2 rounded-lg border text-sm transition-colors " + (on ? "font-semibold bg-rw-accent text-rw-dark border-rw-accent" : "border-rw-border text-rw-text-secondary hover:border-rw-border-hover hover:text-rw-text"));
        builder.AddContent(383, label);
        builder.CloseElement();
    };

    /// <summary>
    /// Every current URL parameter except the free-text field's own - replayed as
    /// hidden inputs so a submit doesn't throw the selection away.
    /// </summary>
    private IEnumerable<KeyValuePair<string, string>> HiddenFields(string exceptKey)
    {
        // The selection's own query encoding.
        var query = Selection.ToQuery().TrimStart('?');
        // The selection's own query string is split on '&'. Empty segments are removed by the
        // split option, and pairs with no '=' or an empty key are skipped (an index of -1 or 0).
        foreach (var pair in query.Split('&', System.StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            if (separator <= 0)
            {
                continue;
            }

            // Keys and values are unescaped here because the browser encodes the hidden inputs
            // again when the form is submitted.
            var key = System.Uri.UnescapeDataString(pair[..separator]);
            // The excluded key is compared ordinally, unlike the case-insensitive option and axis
            // matching.
            if (string.Equals(key, exceptKey, System.StringComparison.Ordinal))
            {
                continue;
            }

            // Only the first '=' separates key from value, so a value that itself contains '=' is
            // kept whole. For instance, "?a=1&n=x%3Dy&b" with key n excluded yields just (a, "1"),
            // since "b" has no '='.
            yield return new KeyValuePair<string, string>(key, System.Uri.UnescapeDataString(pair[(separator + 1)..]));
        }
    }

    /// <summary>
    /// The step that carries the recurring add-on, or <c>""</c> where the structure
    /// has none.
    /// </summary>
    private string AddonStep => Structure.Addon?.Step ?? "";

    /// <summary>
    /// Prices each option and each model as its own selection.
    /// </summary>
    [Inject]
    private StationBuilder Builder { get; set; } = null!;

    /// <summary>
    /// Selects the step definition and copy, and is compared with "machine", "cobot", SetBlockStep
    /// and AddonStep to switch parts of the layout.
    /// </summary>
    [Parameter, EditorRequired]
    public string StepKey { get; set; } = "";

    [Parameter, EditorRequired]
    public ConfiguratorStructure Structure { get; set; } = new();

    [Parameter, EditorRequired]
    public ConfiguratorContent Copy { get; set; } = new();

    /// <summary>
    /// The published catalog the options and models are priced against.
    /// </summary>
    [Parameter, EditorRequired]
    public PublishedCatalog Catalog { get; set; } = PublishedCatalog.Empty;

    /// <summary>
    /// The null! default is never relied on in the shown code: every read uses ?. or a pattern,
    /// apart from the currency branch that has already tested Line.
    /// </summary>
    [Parameter, EditorRequired]
    public StationLine Line { get; set; } = null!;

    [Parameter, EditorRequired]
    public string Language { get; set; } = "";

    /// <summary>
    /// Passed straight to each spec table for its untranslated notes.
    /// </summary>
    [Parameter]
    public string? UntranslatedIn { get; set; }

    /// <summary>
    /// When null, the summary column, the torch chooser's line, the ask-for-price enquiry and both
    /// add-on placements are all left out.
    /// </summary>
    [Parameter]
    public StationQuote? Quote { get; set; }

    [Parameter]
    public string ConfigurationUrl { get; set; } = "";

    [Parameter]
    public bool BuyerSuppliesRobot { get; set; }

    /// <summary>
    /// Inline enquiry shown in the detail pane when the selected line has no price yet.
    /// </summary>
    [Parameter]
    public RenderFragment<StationQuote>? AskForPrice { get; set; }

    /// <summary>One product photo, shown in the detail pane where the line has an
    /// image slot.</summary>
    [Parameter]
    public RenderFragment<ProductPhoto>? Photo { get; set; }

    /// <summary>Wrapper-owned control for the step's recurring choice, rendered on the
    /// add-on step when the quote offers one - inside the standard set on the set-block step.</summary>
    [Parameter]
    public RenderFragment? Addon { get; set; }

    /// <summary>
    /// Name is the key used in data-axis and by CellFor. Values are the distinct non-empty cell
    /// values, and Current is null when no grid cell is selected.
    /// </summary>
    private sealed record Axis(string Name, string? Label, IReadOnlyList<string> Values, string? Current);

    /// <summary>
    /// Target is the selection that would pick this model. Line is that selection's priced line for
    /// the step, or null when the build has none.
    /// </summary>
    private sealed record ModelRow(MigModel Model, StationSelection Target, StationLine? Line)
    {
        /// <summary>
        /// The title falls back to the model's name when there is no priced line.
        /// </summary>
        public string Title => Line?.Title ?? Model.Name;
    }
}
