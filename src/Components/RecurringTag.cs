/*
 * Renders a recurring offer as an outer span with two optional parts. The first is the per-period
 * figure, formatted in the offer's currency and followed by the period word from the copy. The
 * second is a block of term lines, each filling a copy template through Term with its figures in
 * order.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PribeVio.Configurator.Components;

/// <summary>
/// A recurring offer: its figure per period, and its terms — the minimum term, what one invoice
/// bills and, when offered, the prepaid alternative. Either half can be left out.
/// </summary>
public class RecurringTag : ComponentBase
{
    [Parameter, EditorRequired] public RecurringOffer Recurring { get; set; } = default!;
    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();
    [Parameter, EditorRequired] public string Language { get; set; } = "";
    [Parameter] public bool Figure { get; set; } = true;
    [Parameter] public bool Terms { get; set; } = true;
    [Parameter] public string Class { get; set; } = "";
    [Parameter] public string TermsClass { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var addon = Copy.Addon;
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", Class);
        if (Figure)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "data-recurring-figure", "1");
            builder.AddAttribute(4, "class", "font-mono");
            builder.AddContent(5, Money.Format(Recurring.Amount, Recurring.Currency, Language) + "\u00A0"
                + addon.Per.GetValueOrDefault(Recurring.Per, ""));
            builder.CloseElement();
        }
        if (Terms)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "data-recurring-terms", "1");
            builder.AddAttribute(8, "class", TermsClass);
            // A minimum term of zero months or fewer is not shown, while the billing term always
            // is.
            if (Recurring.MinimumTermMonths > 0) Term(builder, addon.MinimumTerm, Recurring.MinimumTermMonths);
            Term(builder, addon.Billed, Money.Format(Recurring.BilledAmount, Recurring.Currency, Language), Recurring.BilledMonths);
            if (Recurring.HasPrepaid)
                Term(builder, addon.Prepaid, Money.Format(Recurring.PrepaidAmount!.Value, Recurring.Currency, Language), Recurring.PrepaidMonths!.Value);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static void Term(RenderTreeBuilder builder, string template, params object[] figures)
    {
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "block");
        // Figures fill {0}, {1} in order, so "Billed {0} every {1} months" takes the formatted
        // amount, then the month count.
        builder.AddContent(11, string.Format(CultureInfo.InvariantCulture, template, figures));
        builder.CloseElement();
    }
}
