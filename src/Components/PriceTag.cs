using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PribeVio.Configurator.Components;

/// <summary>
/// One price as the buyer reads it: a priced amount (after the "from" label when it is a floor,
/// before the "net" label unless told otherwise), or the words for any other price state.
/// </summary>
public class PriceTag : ComponentBase
{
    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();
    [Parameter, EditorRequired] public LinePrice State { get; set; }
    [Parameter] public decimal? Amount { get; set; }
    [Parameter, EditorRequired] public string Currency { get; set; } = "";
    [Parameter, EditorRequired] public string Language { get; set; } = "";
    [Parameter] public bool ShowFrom { get; set; }
    [Parameter] public bool ShowNet { get; set; } = true;
    [Parameter] public string Class { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", Class);
        // A priced state without a figure has none to show, so it reads as awaiting one.
        if (State == LinePrice.Priced && Amount is { } amount)
        {
            if (ShowFrom) builder.AddContent(3, Copy.Labels.From + "\u00A0");
            builder.AddContent(4, Money.Format(amount, Currency, Language));
            if (ShowNet) builder.AddContent(5, "\u00A0" + Copy.Labels.Net);
        }
        else
        {
            builder.AddContent(6, State switch
            {
                LinePrice.NotPricedInThisCurrency => Copy.Labels.NotInThisCurrency,
                LinePrice.NotSupplied => Copy.Labels.NotSupplied,
                LinePrice.NoCharge => Copy.Labels.NoCharge,
                LinePrice.QuotedPerProject => Copy.Labels.QuotedPerProject,
                _ => Copy.Labels.AwaitingPrice,
            });
        }
        builder.CloseElement();
    }
}
