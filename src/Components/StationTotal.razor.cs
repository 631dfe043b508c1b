/*
 * Renders a station quote's total as inline spans. A one-time label goes first when the quote also
 * has a recurring part. If nothing is priced, the whole-configuration-quoted text is shown instead
 * of any figure. Otherwise the output is the formatted amount with its net label, an optional
 * "from" prefix, and a trailing note naming the terms that have no price. Each builder call uses a
 * fixed sequence number, and every call site has its own, which Blazor's render diffing depends
 * on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PribeVio.Configurator.Components;

public class StationTotal : ComponentBase
{
    [Parameter, EditorRequired] public StationQuote Quote { get; set; } = default!;
    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();
    [Parameter, EditorRequired] public string Language { get; set; } = "";
    [Parameter] public string Class { get; set; } = "font-mono";
    [Parameter] public string MutedClass { get; set; } = "text-rw-text-muted text-[0.8em] font-normal";
    [Parameter] public string QuotedClass { get; set; } = "font-mono text-rw-text-secondary";
    [Parameter] public string OneTimeClass { get; set; } = "text-rw-text-muted text-[0.8em] font-normal font-sans whitespace-nowrap";
    [Parameter] public string TermClass { get; set; } = "text-rw-accent/80 text-[0.72em] font-normal";

    /// <summary>
    /// Puts the missing-price label before a comma-separated list of unknown term names. For
    /// example, two unknown terms A and B read "label A, B".
    /// </summary>
    private string MissingText =>
        Copy.Labels.MissingPrice + " " + string.Join(", ", Quote.UnknownTerms.Select(t => Copy.UnknownTermName(t.StepKey, t.Title)));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The one-time label is used only when the quote has a recurring part and the copy
        // supplies non-empty text. Otherwise it is null and no label span is emitted in either
        // branch.
        string? oneTimeLabel = Quote.Recurring is not null && !string.IsNullOrEmpty(Copy.Labels.OneTimeTotal)
            ? Copy.Labels.OneTimeTotal
            : null;

        // With nothing priced there is no amount to format. This branch shows the quoted text in
        // the quoted class and returns before any of the total markup below is built.
        if (Quote.NothingIsPriced)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", QuotedClass);
            if (oneTimeLabel is not null)
            {
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "data-one-time-label", "1");
                builder.AddAttribute(4, "class", OneTimeClass);
                builder.AddContent(5, oneTimeLabel);
                builder.CloseElement();
                builder.AddContent(6, " ");
            }
            builder.AddContent(7, Copy.Labels.WholeConfigurationQuoted);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", Class);
        if (oneTimeLabel is not null)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "data-one-time-label", "1");
            builder.AddAttribute(12, "class", OneTimeClass);
            builder.AddContent(13, oneTimeLabel);
            builder.CloseElement();
            builder.AddContent(14, " ");
        }

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "whitespace-nowrap");
        // When some terms are unknown, the amount gets the copy's "from" prefix. The non-breaking
        // space keeps that prefix on the same line as the figure.
        if (Quote.HasUnknownTerms)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", MutedClass);
            builder.AddContent(19, Copy.Labels.From);
            builder.AddContent(20, "\u00A0");
            builder.CloseElement();
        }
        builder.AddContent(21, Money.Format(Quote.Total, Quote.Currency, Language));
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", MutedClass);
        builder.AddContent(24, "\u00A0");
        builder.AddContent(25, Copy.Labels.Net);
        builder.CloseElement();
        builder.CloseElement();

        if (Quote.HasUnknownTerms)
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", TermClass);
            // Added as markup so the &#160; entity renders as a space; AddContent would escape it
            // and show the entity text literally.
            builder.AddMarkupContent(28, "&#160;· ");
            builder.AddContent(29, MissingText);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
