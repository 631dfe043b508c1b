using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace PribeVio.Configurator.Components;

/// <summary>
/// Carrier for the step-component base class: shared <see cref="StationSelection"/>
/// parameter, link helpers, per-step modes (Path, ShowSummary), and the optional <see cref="OnChange"/> event/handler.
/// Derived step components use <c>@inherits StepComponentBase</c> and assign
/// <see cref="Path"/> in the page markup; the base supplies the parameter
/// declarations so each step doesn't re-declare them.
/// </summary>
public abstract class StepComponentBase : ComponentBase
{
    /// <summary>The active station state.</summary>
    [Parameter, EditorRequired]
    public StationSelection Selection { get; set; } = default!;

    /// <summary>The path of this step component, used when building link URLs.</summary>
    [Parameter, EditorRequired]
    public string Path { get; set; } = "";

    /// <summary>
    /// Optional per-destination href override; when absent or when it yields no href, the
    /// default is <see cref="StationSelection.ToUrl"/>.
    /// </summary>
    [Parameter]
    public Func<StationSelection, string>? HrefFor { get; set; }

    /// <summary>Whether the step shows its summary.</summary>
    [Parameter]
    public bool ShowSummary { get; set; } = true;

    /// <summary>
    /// Optional: when supplied, choices invoke this callback with the destination state
    /// instead of navigating. Absent → standard <c>href</c> anchors plus full navigation.
    /// </summary>
    [Parameter]
    public EventCallback<StationSelection> OnChange { get; set; }

    /// <summary>True when the host wired an interactive <see cref="OnChange"/> callback.</summary>
    protected bool Interactive => OnChange.HasDelegate;

    /// <summary>
    /// The href of a destination link: the per-component <see cref="HrefFor"/> override when it
    /// yields one, else the URL of <paramref name="next"/>.
    /// </summary>
    protected string Href(StationSelection next)
        => HrefFor?.Invoke(next) ?? next.ToUrl(Path);

    /// <summary>
    /// Handle a choice. Always fires <see cref="OnChange"/> when wired, even when the new
    /// <see cref="StationSelection"/> is identical to the current one.
    /// </summary>
    protected Task Choose(StationSelection next)
        => Interactive ? OnChange.InvokeAsync(next) : Task.CompletedTask;

    /// <summary>
    /// A single field changed: rebuilds the state with <paramref name="value"/> under
    /// <paramref name="key"/> and parses it like a link target.
    /// </summary>
    protected Task ChooseField(string key, string value, ConfiguratorStructure structure, string language)
    {
        // Without a wired callback nothing is rebuilt, because the markup navigates through plain
        // links instead.
        if (!Interactive) return Task.CompletedTask;
        // The current state is round-tripped through its query string so the changed field is
        // parsed by the same rules as a link target.
        var parameters = new Dictionary<string, StringValues>(
            QueryHelpers.ParseQuery(Selection.ToQuery()), StringComparer.Ordinal)
        {
            // The indexer overwrites any existing value for the key; a null value becomes an empty
            // string rather than removing the field.
            [key] = value ?? "",
        };
        // The result reaches the host even when parsing yields the same state as before.
        return OnChange.InvokeAsync(StationSelection.Parse(
            new Microsoft.AspNetCore.Http.QueryCollection(parameters), structure, language));
    }
}
