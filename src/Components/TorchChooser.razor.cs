/*
 * Renders the torch section of the machine step from the line's torch detail, and renders nothing
 * when the line has no detail. Every link and form starts from one selection: the current
 * selection with the torch variant and angle pinned and the step set to Machine. Variant choices
 * appear as a radio group of links only when there are at least two. Each link works as a plain
 * navigation and also through Choose when the page is interactive. The angle is edited in a GET
 * form that rebuilds the selection from hidden fields, or through ChooseField on change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace PribeVio.Configurator.Components;

public class TorchChooser : StepComponentBase
{
    [Parameter] public StationLine? Line { get; set; }
    [Parameter] public ConfiguratorStructure? Structure { get; set; }
    [Parameter, EditorRequired] public ConfiguratorContent Copy { get; set; } = new();
    [Parameter, EditorRequired] public string Currency { get; set; } = "";
    [Parameter, EditorRequired] public string Language { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var detail = Line?.TorchDetail;
        if (detail is null) return;

        var copy = Copy.StepCopyFor("machine").TorchChooser;
        // Each variant link and the angle form change one value of this copy. The rest of the
        // current torch state and the machine step carry over. For example, a variant click keeps
        // the present angle.
        var torchSelection = Selection with
        {
            TorchVariant = detail.VariantKey,
            TorchAngle = detail.Angle,
            Step = ConfiguratorStep.Machine
        };

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "id", "torch");
        builder.AddAttribute(2, "data-torch-chooser", "1");
        builder.AddAttribute(3, "class", "mt-6 pt-5 border-t border-rw-border");

        builder.OpenElement(4, "h4");
        builder.AddAttribute(5, "class", "text-sm font-bold text-rw-text leading-snug");
        builder.AddContent(6, Copy.Torch.LineTitle);
        builder.CloseElement();

        // With one choice or none there is nothing to pick, so the radio group is skipped and only
        // the angle form is shown.
        if (detail.Choices.Count > 1)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "data-torch-variants", "1");
            builder.AddAttribute(9, "class", "mt-3 max-w-md");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
            builder.AddContent(12, copy.VariantLabel);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n                ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "grid grid-cols-1 gap-2.5");
            builder.AddAttribute(16, "role", "radiogroup");
            builder.AddAttribute(17, "aria-label", copy.VariantLabel);
            foreach (var choice in detail.Choices)
            {
                builder.OpenElement(18, "a");
                // The href gives a working link without interactivity. The onclick calls Choose
                // with the same selection, so both paths lead to the same state.
                builder.AddAttribute(19, "href", Href(torchSelection with { TorchVariant = choice.Key }));
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Choose(torchSelection with { TorchVariant = choice.Key })));
                // When the page is interactive, the browser's own navigation is suppressed so that
                // the click is handled only by Choose.
                builder.AddEventPreventDefaultAttribute(21, "onclick", Interactive);
                builder.AddAttribute(22, "role", "radio");
                builder.AddAttribute(23, "aria-checked", choice.Selected ? "true" : "false");
                builder.AddAttribute(24, "data-torch-variant", choice.Key);
                builder.AddAttribute(25, "class", ChoiceChip.Classes(choice.Selected) + " flex justify-between items-baseline gap-3.5");

                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "block text-sm font-semibold tracking-[-0.1px]");
                builder.AddContent(28, choice.Label);
                builder.CloseElement();

                // The price is shown only for choices that carry an amount. Without one, the chip
                // holds just its label.
                if (choice.Amount is decimal amount)
                {
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "block text-sm tabular-nums text-rw-text-muted whitespace-nowrap text-right");
                    builder.AddContent(31, Money.Format(amount, Currency, Language));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // A GET to the current path means a plain submit, without interactivity, reloads the page
        // with the new angle in the query. When the page is interactive, the submit is prevented
        // and the change handler applies the value instead.
        builder.OpenElement(32, "form");
        builder.AddAttribute(33, "data-torch-angle", "1");
        builder.AddAttribute(34, "method", "get");
        builder.AddAttribute(35, "action", Path);
        builder.AddAttribute(36, "data-enhance");
        builder.AddAttribute(37, "class", "mt-3");
        builder.AddEventPreventDefaultAttribute(38, "onsubmit", Interactive);
        // Hidden inputs carry the fields ToFields returns for the pinned selection, so a plain
        // submit keeps the rest of the configuration. The angle itself comes from the number input
        // named torch_angle below.
        foreach (var field in torchSelection.ToFields(["torch_angle"]))
        {
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "type", "hidden");
            builder.AddAttribute(41, "name", field.Key);
            builder.AddAttribute(42, "value", field.Value);
            builder.CloseElement();
        }

        builder.OpenElement(43, "label");
        builder.AddAttribute(44, "for", "torch-angle");
        builder.AddAttribute(45, "class", "block text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
        builder.AddContent(46, copy.AngleLabel);
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n            ");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "flex flex-wrap items-center gap-x-3 gap-y-2");

        builder.OpenElement(50, "span");
        builder.AddAttribute(51, "class", "inline-flex items-center gap-1");
        builder.OpenElement(52, "input");
        builder.AddAttribute(53, "id", "torch-angle");
        builder.AddAttribute(54, "type", "number");
        builder.AddAttribute(55, "name", "torch_angle");
        // The typed text is passed to ChooseField with the structure and language. Without a
        // structure the change does nothing and returns a completed task.
        builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => Structure is not null
                ? ChooseField("torch_angle", e.Value?.ToString(), Structure, Language)
                : Task.CompletedTask));
        // Invariant culture keeps the number in the dot-separated form that a number input parses,
        // whatever the page language is.
        builder.AddAttribute(57, "value", detail.Angle.ToString(CultureInfo.InvariantCulture));
        // The detail's bounds become the input's min and max, so the browser checks the range
        // before the form is submitted.
        builder.AddAttribute(58, "min", detail.AngleMin);
        builder.AddAttribute(59, "max", detail.AngleMax);
        builder.AddAttribute(60, "step", "1");
        builder.AddAttribute(61, "inputmode", "numeric");
        builder.AddAttribute(62, "required");
        builder.AddAttribute(63, "class", "w-24 rounded-lg border border-rw-border bg-rw-dark px-3 py-1.5 font-mono text-sm text-rw-text focus:outline-none focus:border-rw-accent");
        builder.CloseElement();
        builder.AddMarkupContent(64, "\n                    ");
        builder.AddMarkupContent(65, "<span class=\"text-sm text-rw-text-secondary\">°</span>");
        builder.CloseElement();
        builder.AddMarkupContent(66, "\n                ");

        builder.OpenElement(67, "button");
        builder.AddAttribute(68, "type", "submit");
        builder.AddAttribute(69, "class", "px-3 py-1.5 rounded-lg border border-rw-border text-xs font-semibold text-rw-text hover:border-rw-accent hover:text-rw-accent transition-colors");
        builder.AddContent(70, copy.AngleSubmit);
        builder.CloseElement();
        builder.AddMarkupContent(71, "\n                ");

        builder.OpenElement(72, "span");
        // Exposes the angle currently applied, and states it in the copy's degree phrasing next to
        // the button.
        builder.AddAttribute(73, "data-torch-angle-applied", detail.Angle);
        builder.AddAttribute(74, "class", "text-xs text-rw-text-muted");
        builder.AddContent(75, TorchCopy.WithDegrees(copy.AngleApplied, detail.Angle));
        builder.CloseElement();
        builder.CloseElement();

        // The hint is built from the default angle. The paragraph is left out when the copy yields
        // empty text.
        var hint = TorchCopy.WithDegrees(copy.AngleHint, detail.AngleDefault);
        if (!string.IsNullOrEmpty(hint))
        {
            builder.OpenElement(76, "p");
            builder.AddAttribute(77, "data-torch-angle-hint", "1");
            builder.AddAttribute(78, "class", "text-xs text-rw-text-muted mt-1");
            builder.AddContent(79, hint);
            builder.CloseElement();
        }
        // Closes the angle form, then the torch section.
        builder.CloseElement();
        builder.CloseElement();
    }
}
