using PribeVio.Configurator.Catalog;
using YamlDotNet.Serialization;

namespace PribeVio.Configurator;

/// <summary>
/// The machine structure and decision trees, editable by non-programmers —
/// <c>configurator.yaml</c>. Field names are snake_case in YAML
/// (<c>price_product</c>, <c>spec_products</c>); the underscored convention
/// maps them. Product ids validate against the PUBLISHED catalogue.
/// </summary>
public sealed class ConfiguratorStructure
{
    private const string CatalogRoleWeldingMachine = "welding_machine";
    private const string CatalogRoleService = "service";
    private const string CatalogRoleAccessory = "accessory";

    /// <summary>
    /// Every catalogue id this structure emits that the PUBLISHED catalogue
    /// does not ground, where it is bound, and the reason — one deterministic
    /// sweep over the resolvers and the binding's required role. An id the
    /// catalogue knows but under another role is reported as a role mismatch.
    /// </summary>
    public IReadOnlyList<UnresolvedBinding> UnresolvedProductBindings(PublishedCatalog catalog)
    {
        var found = new List<UnresolvedBinding>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        void Check(string? id, string where, string? requiredRole = null)
        {
            // Empty ids are skipped, and each id is checked once per location, so a repeated spec
            // id in one list reports once; the key is case-insensitive.
            if (id == null || id.Length == 0 || !seen.Add(where + "|" + id)) return;
            var product = catalog.Product(id);
            if (product == null)
            {
                found.Add(new UnresolvedBinding(id, where, "no such product in the published catalogue"));
                return;
            }
            // A role check runs only when a role is required; the product is already known to
            // exist at this point.
            if (requiredRole != null && requiredRole.Length > 0
                && !string.Equals(product.Role, requiredRole, StringComparison.OrdinalIgnoreCase))
                found.Add(new UnresolvedBinding(id, where,
                    $"carries role '{product.Role}', not '{requiredRole}'"));
        }
        Check(StandardSet.PriceProduct, "standard_set.price_product");
        foreach (var spec in StandardSet.SpecProducts) Check(spec, "standard_set.spec_products");
        foreach (var included in Included) Check(included.Product, $"included[{included.Key}]");
        foreach (var (count, product) in Integration.ByCustomCount)
            Check(product, $"integration.by_custom_count[{count}]");
        Check(Addon?.Product, "addon.product", CatalogRoleService);
        Check(Installation?.Product, "installation.product", CatalogRoleService);
        // Every external-axis part binding carries the axis step's declared role.
        var axisRole = Step("axis")?.Role;
        Check(ExternalAxis.Track.CarriageProduct, "external_axis.track.carriage_product", axisRole);
        foreach (var section in ExternalAxis.Track.Sections)
            Check(section.Product, $"external_axis.track.sections[{section.Key}].product", axisRole);
        foreach (var variant in ExternalAxis.Rotary.Variants)
            Check(variant.Product, $"external_axis.rotary.variants[{variant.Key}].product", axisRole);
        foreach (var step in Steps)
        {
            foreach (var option in step.Options)
            {
                // The spec product is held to the step's role, while the price product is checked
                // for existence only.
                Check(option.EffectiveSpecProduct, $"steps[{step.Key}].{option.Key}.spec_product", step.Role);
                Check(option.EffectivePriceProduct, $"steps[{step.Key}].{option.Key}.price_product");
                foreach (var also in option.AlsoSpecProducts)
                    Check(also, $"steps[{step.Key}].{option.Key}.also_spec_products");
                // A grid cell needs BOTH coordinates — one declared, the other
                // absent is a content error.
                var hasOptic = option.Optic is { Length: > 0 };
                var hasLength = option.Length is { Length: > 0 };
                // True when exactly one is set: an option with optic "x" but no length is reported
                // against the option key itself, not a product id.
                if (hasOptic != hasLength)
                    found.Add(new UnresolvedBinding(option.Key,
                        $"steps[{step.Key}].{option.Key}",
                        "declares only one of optic/length — a grid cell needs both coordinates or neither"));
            }
        }
        // MIG/TIG models: each resolver model must resolve to a welding
        // machine — a retired id fails this sweep instead of a customer page
        // mid-answer.
        foreach (var model in Resolvers.Mig.Models)
            Check(model.Product, $"resolvers.mig[{model.Name}].product", CatalogRoleWeldingMachine);
        // The torch variants (MIG) each price AND spec via their own product id.
        foreach (var torchVariant in Torch?.Variants ?? new List<TorchVariantDefinition>())
            Check(torchVariant.Product, $"torch.variants[{torchVariant.Key}].product", CatalogRoleAccessory);
        foreach (var model in Resolvers.Tig.Models)
            Check(model.Product, $"resolvers.tig[{model.Name}].product", CatalogRoleWeldingMachine);
        return found;
    }

    public StepDefinition? Step(string key) =>
        Steps.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The POINT-OF-SALE currency for a page language (configurator.yaml
    /// currency): the language's own offer, falling back to <c>en</c>, then
    /// an empty offer.
    /// </summary>
    public CurrencyOffer CurrencyFor(string language)
    {
        // Language keys match exactly as written in YAML; "EN" does not find "en".
        if (Currency.TryGetValue(language, out var offer))
            return offer;
        // With no "en" entry either, the result is an empty offer whose default is PLN and which
        // offers nothing.
        return Currency.TryGetValue("en", out var fallback)
            ? fallback
            : new CurrencyOffer();
    }

    public AddonDefinition? Addon { get; set; }
    public InstallationDefinition? Installation { get; set; }
    public TorchDefinition? Torch { get; set; }
    public Dictionary<string, CurrencyOffer> Currency { get; set; } = new();
    public StandardSet StandardSet { get; set; } = new();
    public List<IncludedLine> Included { get; set; } = new();
    public IntegrationRule Integration { get; set; } = new();
    public ExternalAxisDefinition ExternalAxis { get; set; } = new();
    public SummaryDefinition Summary { get; set; } = new();
    public RoiConstants Roi { get; set; } = new();
    public List<StepDefinition> Steps { get; set; } = new();
    public ResolverSet Resolvers { get; set; } = new();
    public VendorCopyRules VendorCopy { get; set; } = new();
    public List<FeatureComparison> Comparisons { get; set; } = new();

    /// <summary>Ids deliberately left unresolved.</summary>
    public Dictionary<string, string> KnownUnresolvedBindings { get; set; } = new();
}

/// <summary>One catalogue binding one resolver emits that the catalogue does not ground.</summary>
/// <param name="ProductId">The unresolved catalogue id.</param>
/// <param name="Where">The binding's resolver path and id.</param>
/// <param name="Why">Why the catalogue does not ground it (unknown id, or a binding role the row does not carry).</param>
public sealed record UnresolvedBinding(string ProductId, string Where, string Why);

/// <summary>Two-column feature comparison row.</summary>
public sealed class FeatureComparison
{
    public string Camera { get; set; } = "";
    public string Machine { get; set; } = "";
}

/// <summary>
/// The configurator's POINT-OF-SALE currency fact — configurator.yaml:
/// which currencies each page language offers, and which it shows by default.
/// </summary>
public sealed class CurrencyOffer
{
    /// <summary>The currency shown when the requested one is not offered.</summary>
    public string Default { get; set; } = "PLN";

    /// <summary>Offered currencies.</summary>
    public List<string> Offered { get; set; } = new();

    /// <summary>
    /// Case-insensitive, so "eur" matches an offered "EUR".
    /// </summary>
    public bool Offers(string currency) =>
        Offered.Any(c => string.Equals(c, currency, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A requested currency when offered, the declared default otherwise.
    /// </summary>
    public string Normalise(string? requested) =>
        !string.IsNullOrEmpty(requested) && Offers(requested)
            ? Offered.First(c => string.Equals(c, requested, StringComparison.OrdinalIgnoreCase))
            : Default;
}
