/*
 * Renders one labelled answer group: a role=group wrapper named by the label, the label as a
 * visible heading, the caller's child content in a wrapping flex row, and an optional note
 * beneath.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PribeVio.Configurator.Components;

/// <summary>One question: its label, its answers (the child content) and, when authored, a note.</summary>
public class Question : ComponentBase
{
    [Parameter] public string Label { get; set; } = "";
    [Parameter] public string Note { get; set; } = "";
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "group");
        // The same label text names the group for assistive technology.
        builder.AddAttribute(2, "aria-label", Label);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "block text-sm font-semibold mb-2");
        builder.AddContent(5, Label);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex flex-wrap gap-2");
        builder.AddContent(8, ChildContent);
        builder.CloseElement();
        // An empty or null note leaves the paragraph out entirely, so a question without a note
        // adds no empty element.
        if (!string.IsNullOrEmpty(Note))
        {
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "text-xs text-rw-text-muted mt-2 leading-relaxed");
            builder.AddContent(11, Note);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
