using ModelingEvolution.PropertyKinds;

namespace PribeVio.Configurator.Catalog;

/// <summary>
/// The translated catalog artifact for one language
/// (<c>catalog.{language}.yaml</c>): identity and display — no prices.
/// </summary>
public sealed class CatalogDocument
{
    /// <summary>
    /// Only contract 1 is read; any other value makes the service drop the whole file.
    /// </summary>
    public int Contract { get; init; }
    public string GeneratedAt { get; init; } = "";
    public string Digest { get; init; } = "";
    public string Language { get; init; } = "";
    /// <summary>
    /// Read from the file but never consulted when this catalogue is loaded.
    /// </summary>
    public string FallbackLanguage { get; init; } = "";
    public bool Translated { get; init; }

    public string LabelsTranslated { get; init; } = "";

    public string AsOf { get; init; } = "";

    public List<CatalogProduct> Products { get; init; } = [];
}

/// <summary>
/// One product's identity and display text; prices sit in the pricing file under the same Id.
/// </summary>
public sealed class CatalogProduct
{
    public string Id { get; init; } = "";

    /// <summary>
    /// Marks the product as sold by quote; no price figure lives here.
    /// </summary>
    public bool PriceOnRequest { get; init; }

    public string Role { get; init; } = "";
    public string? Description { get; init; }

    /// <summary>
    /// The product's family and its authored display name. <b>Display only.</b>
    /// </summary>
    public string? FamilyId { get; init; }
    public string? Family { get; init; }

    public string Name { get; init; } = "";

    /// <summary>Catalogue order.</summary>
    public List<CatalogFeature> Features { get; init; } = [];
}

public sealed class CatalogFeature
{
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
    /// <summary>
    /// Both flags default to true, so a file that leaves them out reads as translated.
    /// </summary>
    public bool NameTranslated { get; init; } = true;
    public bool ValueTranslated { get; init; } = true;

    /// <summary>The value kind, read from its token; <see cref="PropertyKindRef.Unknown"/> when absent.</summary>
    public PropertyKindRef Kind { get; init; } = PropertyKindRef.Unknown;
    /// <summary>
    /// Unit takes part in building the facet together with the kind.
    /// </summary>
    public string? Unit { get; init; }

    /// <summary>Machine text; every relational operation reads this and never Display.</summary>
    public string Canonical { get; init; } = "";

    /// <summary>The ERP's own presentation — rendered, never compared.</summary>
    public string Display { get; init; } = "";

    /// <summary>The facet of <see cref="Canonical"/> by <see cref="Kind"/> and <see cref="Unit"/>;
    /// <paramref name="domain"/> is the comparison scope's values.</summary>
    public PropertyFacet Facet(IReadOnlyList<string>? domain = null) =>
        PropertyKindCatalog.Default.Facet(Kind, Canonical, Unit, domain);
}
