using Microsoft.AspNetCore.Components;

namespace PribeVio.Configurator.Components;

/// <summary>
/// A mutually-exclusive chip button (radio-like).
/// </summary>
public class ChoiceChip : ComponentBase
{
    /// <summary>Selected treatment: left accent rail + tint.</summary>
    public static string Classes(bool selected) =>
        "relative pl-3 py-3 text-left transition-colors duration-150 "
        + "sm:border sm:rounded-[3px] sm:px-[15px] sm:py-[13px] "
        + "hover:border-rw-border-hover "
        + "focus-visible:outline focus-visible:outline-2 focus-visible:outline-offset-2 focus-visible:outline-rw-accent "
        + (selected
            ? "border-rw-accent text-rw-text bg-rw-accent/10 shadow-[inset_3px_0_0_#f8bd26]"
            : "border-rw-border text-rw-text-secondary sm:bg-[#0f0f16]");
}
