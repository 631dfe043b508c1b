namespace PribeVio.Configurator;

/// <summary>
/// Dimension names. These MUST match where.rhai, the .claude/skills/add-*.md files and
/// the order of RenderProductConfigurator in PribeVio.CameraServer.Vision.Overlay.
/// </summary>
public static class Dim
{
    public const string View = "view";
    public const string Enclosure = "enclosure";
    public const string Size = "size";
    public const string Ai = "ai";
    public const string License = "license";

    // The vocabulary of the enum-valued dimensions the Vision rules COMPARE against — compared in
    // Presentation/Pages/ProductMatrix.razor and Presentation/Components/VisionWizard.razor. A value
    // the page's own Enum called "not kept" would otherwise be COMPARED by a literal nobody owns
    // (ADR 0019 A3).
    public const string NoMonitor = "none";
    public const string Neuron = "neuron";
    /// <summary>
    /// This shares its value with NoMonitor and NoLicense. Only the dimension it is paired with
    /// tells them apart.
    /// </summary>
    public const string NoAi = "none";
    public const string NoLicense = "none";

    /// <summary>
    /// Only the five dimension names, in this order. The "none" values above are choices, not
    /// dimensions, and are not listed.
    /// </summary>
    public static readonly string[] All = { View, Enclosure, Size, Ai, License };
}

/// <summary>
/// The configurator's in-progress vision basket — what the page edits before any of it enters
/// IConfigurationState. Bound state, never a caller-held mutable struct. IMMUTABLE: every edit
/// produces the next state. ADR 0019 A3.
/// </summary>
public readonly record struct VisionBasket(string Size, bool Adaptive, string LicenseKey)
{
    /// <summary>
    /// Only the exact value "none" means no monitor. An empty Size counts as having one.
    /// </summary>
    public bool HasMonitor => Size != Dim.NoMonitor;

    /// <summary>
    /// The scope expression resolving EXACTLY this composition. Built from the basket's OWN
    /// dimension values with the SAME constants the page's Enum and the matrix's ApplicableWhen
    /// key their choices by (ADR 0019 A1). Space-separated: it is interpolated into the
    /// space-delimited <c>display-when</c> attribute.
    /// </summary>
    public string When
    {
        get
        {
            // Adaptive pins ai to neuron and adds the license clause. Otherwise ai is pinned to
            // none and LicenseKey is ignored, so two baskets that differ only in LicenseKey
            // resolve to the same scope.
            var clauses = Adaptive
                ? new[]
                  {
                      (Dim.Size, Size),
                      (Dim.Ai, Dim.Neuron),
                      (Dim.License, LicenseKey),
                  }
                : new[]
                  {
                      (Dim.Size, Size),
                      (Dim.Ai, Dim.NoAi),
                  };
            return VisionRules.When(clauses);
        }
    }
}
