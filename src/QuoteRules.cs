namespace PribeVio.Configurator;

// The integration product picked by the number of custom axes.
public sealed class IntegrationRule
{
    public string Key { get; set; } = "integration";
    public Dictionary<int, string> ByCustomCount { get; set; } = new();

    /// <summary>
    /// A custom-axis count with no entry yields null rather than a product.
    /// </summary>
    public string? ProductFor(int customAxes)
        => ByCustomCount.TryGetValue(customAxes, out var product) ? product : null;
}

// One build step: its key, the role it plays in the build, and its options.
public sealed class StepDefinition
{
    public string Key { get; set; } = "";
    public string Role { get; set; } = "";
    public List<OptionDefinition> Options { get; set; } = [];

    /// <summary>
    /// A null or empty key always returns null; otherwise the first option whose key matches
    /// ignoring case.
    /// </summary>
    public OptionDefinition? Option(string? key)
        => key is { Length: > 0 }
            ? Options.FirstOrDefault(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase))
            : null;

    /// <summary>
    /// The first listed option is the default, so option order in the catalogue matters; an empty
    /// list gives null.
    /// </summary>
    public OptionDefinition? Default => Options.FirstOrDefault();
}

// One option within a step.
//   Product        — the part the option stands for.
//   SpecProduct    — shown in the Specification instead of Product when set.
//   PriceProduct   — priced in the Total instead of Product when set.
//   NotSupplied    — in the catalogue but not orderable.
//   NoCharge       — an option priced at zero.
//   Resolver       — product decided at runtime rather than by this entry.
//   Optic / Length — set together on a grid cell option.
//   Composite      — the option stands for a preset of other parts.
public sealed class OptionDefinition
{
    public string Key { get; set; } = "";
    public string? Product { get; set; }
    /// <summary>
    /// Additional products listed in the Specification alongside the option's own.
    /// </summary>
    public List<string> AlsoSpecProducts { get; set; } = [];
    public string? SpecProduct { get; set; }
    public string? PriceProduct { get; set; }
    public bool NotSupplied { get; set; }
    public bool NoCharge { get; set; }
    public string? IntegrationQuestion { get; set; }
    public string? Resolver { get; set; }
    public string? FreeText { get; set; }
    public bool FreeTextRequired { get; set; }
    public string? Optic { get; set; }
    public string? Length { get; set; }
    /// <summary>
    /// Both Optic and Length must be non-empty; either one alone does not make a grid cell.
    /// </summary>
    public bool IsGridCell => Optic is { Length: > 0 } && Length is { Length: > 0 };
    public bool NoLine { get; set; }
    public List<string> DrivenBrands { get; set; } = [];
    public string? Composite { get; set; }

    // Each role of an option falls back to the option's `Product` when unset.
    public string? EffectiveSpecProduct => SpecProduct ?? Product;
    public string? EffectivePriceProduct => PriceProduct ?? Product;

    // An option that names no product, no resolver and is not free of charge is
    // quoted per project.
    public bool IsProjectQuoted => !NoCharge && Resolver == null && Product == null
                                   && SpecProduct == null && PriceProduct == null;
}
