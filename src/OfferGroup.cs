/*
 * Holds one configurable dimension with its options and picks the default option by an exact,
 * case-sensitive match of DefaultValue against each option's Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Configurator;

public sealed class OfferGroup
{
    public string Dimension { get; set; } = "";

    public string Label { get; set; } = "";

    public bool Vertical { get; set; }

    public string DefaultValue { get; set; } = "";

    /// <summary>
    /// Throws when no option matches, including when Options is empty; when several options share a
    /// value, the first one wins.
    /// </summary>
    public OfferOption Default =>
        Options.FirstOrDefault(o => o.Value == DefaultValue)
        ?? throw new InvalidOperationException(
            $"offer: group '{Dimension}' defaults to '{DefaultValue}', which is not one of its options " +
            $"({string.Join(", ", Options.Select(o => o.Value))})");

    public List<OfferOption> Options { get; set; } = [];
}
