using YamlDotNet.Serialization;

namespace PribeVio.Configurator;

/// <summary>
/// The standard set: its price product and spec products, each with its own
/// explicit catalogue id, resolved at review time against the published
/// catalogue.
/// </summary>
public sealed class StandardSet
{
    public string? PriceProduct { get; set; }
    public List<string> SpecProducts { get; set; } = new();
}

/// <summary>
/// One included line: <c>key</c> names the line, <c>product</c> is its
/// catalogue id.
/// </summary>
public sealed class IncludedLine
{
    public string Key { get; set; } = "";
    public string? Product { get; set; }
}

/// <summary>The machine's addon — a SERVICE line, never part of the standard set.</summary>
public sealed class AddonDefinition
{
    public string Key { get; set; } = "";
    public string Step { get; set; } = "";
    /// <summary>Minimum term in months.</summary>
    public int MinimumTermMonths { get; set; }
    /// <summary>
    /// Read as an integer; a missing YAML key leaves zero.
    /// </summary>
    public int FairUsePartsPerMonth { get; set; }
    public string? Product { get; set; }

    public string Default { get; set; } = "";

    /// <summary>
    /// Whether the addon starts switched on — the deployment's declared
    /// default ("on", "true", "yes" or "1").
    /// </summary>
    public bool DefaultOn =>
        Default is "on" or "true" or "yes" or "1";

    public string ExpectRecurrence { get; set; } = "";
}

/// <summary>
/// The installation-readiness fact. <c>key</c> is its line key and
/// <c>question</c> the answer key the review line reads.
/// </summary>
public sealed class InstallationDefinition
{
    public string Key { get; set; } = "installation";

    /// <summary>The ANSWER KEY, not the step key.</summary>
    public string Question { get; set; } = "site";

    public string Default { get; set; } = "";

    /// <summary>
    /// The default as a site-readiness condition; an empty default means met.
    /// </summary>
    public SiteCondition DefaultSite =>
        StationSelection.ParseSite(Default, SiteCondition.Met);

    public string? Product { get; set; }
}
