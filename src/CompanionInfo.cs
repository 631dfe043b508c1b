/*
 * Immutable records holding configurator data: spec rows with optional fallback-language markers,
 * catalog descriptions, letter-and-frame resolutions, and titled spec lists.
 */
using System.Collections.Generic;

namespace PribeVio.Configurator;

/// <summary>
/// Record equality compares the init-only properties as well as the positional ones.
/// </summary>
public sealed record SpecRow(string Name, string Display, string Note, string? Disclosure = null)
{
    public string Key { get; init; } = "";

    public bool LabelTranslated { get; init; } = true;

    public string? LabelFallbackLanguage { get; init; }

    public string? ValueFallbackLanguage { get; init; }
}

public sealed record CatalogDescription(string Text, string Family, bool RobotClaimStripped);

public sealed record MachineResolution(string Letter, string LetterMeaning, int Frame, string FrameConsequence);

/// <summary>
/// Equality calls the Specs list's own Equals, which for List&lt;T&gt; and arrays compares
/// references, not elements.
/// </summary>
public sealed record CompanionSpec(string Title, IReadOnlyList<SpecRow> Specs);
