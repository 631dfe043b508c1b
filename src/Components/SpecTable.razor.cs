/*
 * Renders one specification track as a heading and a two-column definition list, or nothing at all
 * when Rows is empty. Each SpecRow supplies the label, an optional fallback-language chip on the
 * label, an optional note in a details popover and the displayed value. It can also add a
 * fallback-language chip on the value and a disclosure line; each optional piece is skipped when
 * its string is null or empty. The heading's untranslated tag and the value chips share
 * UntranslatedNote, while label chips use LabelsNote as their tooltip.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PribeVio.Configurator.Components;

/// <summary>
/// The specification block for one track: the <see cref="SpecTable.Title"/> heading, tagged with
/// <see cref="UntranslatedIn"/> and <see cref="UntranslatedNote"/> when set, then one row per
/// <see cref="SpecRow"/> with its label fallback chip, explain popover, value, value fallback chip
/// (<see cref="SpecRow.ValueFallbackLanguage"/>) and disclosure line.
/// </summary>
public class SpecTable : ComponentBase
{
    /// <summary>Track heading.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";

    /// <summary>Language tag shown next to the heading.</summary>
    [Parameter] public string? UntranslatedIn { get; set; }

    /// <summary>Inline note next to it, e.g. "not yet translated" / "nicht übersetzt".</summary>
    [Parameter] public string? UntranslatedNote { get; set; }

    /// <summary><c>Installation.LabelsNote</c> — the tooltip on a row's label fallback chip.</summary>
    [Parameter] public string? LabelsNote { get; set; }

    /// <summary>The "?" chip's accessible name and title.</summary>
    [Parameter] public string? ExplainLabel { get; set; }

    [Parameter, EditorRequired] public IReadOnlyList<SpecRow> Rows { get; set; } = [];

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // An empty Rows renders no wrapper and no heading, so a track without rows leaves nothing
        // in the page.
        if (Rows.Count == 0) return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mt-2");
        __builder.OpenElement(2, "h4");
        __builder.AddAttribute(3, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-2");
        __builder.AddContent(4, Title);
        // The language tag and the note are shown together or not at all, keyed only on
        // UntranslatedIn; a note without a language is never rendered. Example: UntranslatedIn
        // "de" shows "DE" followed by the note.
        string? untranslatedIn = UntranslatedIn;
        if (untranslatedIn != null && untranslatedIn.Length > 0)
        {
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "ml-2 text-rw-teal normal-case tracking-normal");
            __builder.AddContent(7, untranslatedIn.ToUpperInvariant());
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n            ");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "ml-1.5 normal-case tracking-normal text-rw-text-muted");
            __builder.AddContent(11, UntranslatedNote);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n    ");
        __builder.OpenElement(13, "dl");
        __builder.AddAttribute(14, "class", "grid grid-cols-1 md:grid-cols-2 gap-x-8");
        // Declared outside the loop and reassigned for each row, so it only ever holds the current
        // row's value.
        string? valueFallbackLanguage;
        foreach (SpecRow row in Rows)
        {
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "relative border-t border-rw-border py-2 flex justify-between gap-4 text-sm");
            __builder.OpenElement(17, "dt");
            __builder.AddAttribute(18, "class", "text-rw-text-muted shrink-0 max-w-[45%]");
            __builder.AddContent(19, row.Name);
            // The label chip shows the fallback language in upper case, with LabelsNote as its
            // hover title.
            string labelFallbackLanguage = row.LabelFallbackLanguage;
            if (labelFallbackLanguage != null && labelFallbackLanguage.Length > 0)
            {
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "ml-1.5 text-xs text-rw-text-muted align-middle");
                __builder.AddAttribute(22, "title", LabelsNote);
                __builder.AddContent(23, labelFallbackLanguage.ToUpperInvariant());
                __builder.CloseElement();
            }
            // notePopover first holds the row's Note for the explain popover and is reused below
            // for Disclosure; each check reads the variable right after it is reassigned.
            string notePopover;
            notePopover = row.Note;
            if (notePopover != null && notePopover.Length > 0)
            {
                // The popover is a details element: clicking the "?" summary toggles it open. The
                // panel's group-hover and group-open classes show it on hover or while open, with
                // no component state involved.
                __builder.OpenElement(24, "details");
                __builder.AddAttribute(25, "data-clause", "1");
                __builder.AddAttribute(26, "class", "group/clause inline-block align-middle ml-1.5");
                __builder.OpenElement(27, "summary");
                __builder.AddAttribute(28, "aria-label", ExplainLabel);
                __builder.AddAttribute(29, "title", ExplainLabel);
                __builder.AddAttribute(30, "class", "list-none [&::-webkit-details-marker]:hidden cursor-pointer select-none inline-flex items-center justify-center w-4 h-4 rounded-full border border-rw-border text-xs text-rw-text-muted hover:border-rw-border-hover hover:text-rw-text");
                __builder.AddContent(31, "?");
                __builder.CloseElement();
                __builder.AddMarkupContent(32, "\n                            ");
                __builder.OpenElement(33, "div");
                // The panel is absolutely positioned against the row div, which carries the
                // relative class, so it spans the row's full width just below it.
                __builder.AddAttribute(34, "class", "hidden group-hover/clause:block group-open/clause:block absolute left-0 right-0 top-full z-20 mt-1 rounded-lg border border-rw-border bg-rw-dark-tertiary px-3 py-2 text-xs text-rw-text-secondary font-sans font-normal text-left leading-snug shadow-lg");
                __builder.AddContent(35, row.Note);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\n                ");
            __builder.OpenElement(37, "dd");
            __builder.AddAttribute(38, "class", "text-right");
            __builder.OpenElement(39, "span");
            __builder.AddAttribute(40, "class", "font-mono text-rw-text");
            __builder.AddContent(41, row.Display);
            __builder.CloseElement();
            // The value chip follows the value in upper case, with UntranslatedNote as its title,
            // the same note the heading's language tag uses.
            valueFallbackLanguage = row.ValueFallbackLanguage;
            if (valueFallbackLanguage != null && valueFallbackLanguage.Length > 0)
            {
                __builder.OpenElement(42, "span");
                __builder.AddAttribute(43, "data-value-chip", "1");
                __builder.AddAttribute(44, "class", "ml-1.5 text-xs text-rw-teal align-middle");
                __builder.AddAttribute(45, "title", UntranslatedNote);
                __builder.AddContent(46, valueFallbackLanguage.ToUpperInvariant());
                __builder.CloseElement();
            }
            // The disclosure sits inside the dd, so it stays in the value column of its row.
            notePopover = row.Disclosure;
            if (notePopover != null && notePopover.Length > 0)
            {
                // Its own line, below the figure, in the accent colour.
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "block text-xs text-rw-accent font-sans mt-1 leading-snug border-l-2 border-rw-accent/40 pl-2 text-left");
                __builder.AddContent(49, row.Disclosure);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Closes the dl and then the wrapper div opened after the empty-rows check.
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
