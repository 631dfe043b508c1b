/*
 * Renders a product's lead time as a span holding the lead-time label and the day count filled
 * into the days template. It renders nothing unless a well-formed range is given.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PribeVio.Configurator.Catalog;

namespace PribeVio.Configurator.Components;

/// <summary>
/// A product's production range: the lead-time label and its days, one figure or a band. Nothing
/// for a missing or ill-formed range.
/// </summary>
public class LeadTimeTag : ComponentBase
{
    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();
    [Parameter] public LeadTimeRange? LeadTime { get; set; }
    [Parameter] public string Class { get; set; } = "block text-xs text-rw-text-muted";
    [Parameter] public string ValueClass { get; set; } = "font-mono text-rw-text-secondary";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (LeadTime is not { IsWellFormed: true } range) return;
        // A range prints as min–max, so 10 and 14 give "10–14", while a single figure prints the
        // minimum alone. Invariant culture keeps both the text and the data attribute free of
        // culture-specific digits.
        var days = range.IsRange
            ? string.Create(CultureInfo.InvariantCulture, $"{range.Min}–{range.Max}")
            : range.Min.ToString(CultureInfo.InvariantCulture);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "data-lead-time", days);
        builder.AddAttribute(2, "class", Class);
        builder.AddContent(3, Copy.Labels.LeadTime + " ");
        // The day text is the template's only figure and is styled with ValueClass.
        builder.AddMarkupContent(4, CopyMarkup.WithFigures(Copy.Labels.LeadTimeDays, [days], ValueClass));
        builder.CloseElement();
    }
}
