namespace PribeVio.Configurator.Catalog;

/// <summary>
/// One language's published catalogue with the unified pricing artifact: identity and display
/// from the one, net figures and lead times from the other, joined by product id.
/// </summary>
public sealed class PublishedCatalog
{
    public static readonly PublishedCatalog Empty = new(new CatalogDocument(), new PricingDocument());

    private readonly PricingDocument _pricing;

    public PublishedCatalog(CatalogDocument catalog, PricingDocument pricing)
    {
        Catalog = catalog;
        _pricing = pricing;
    }

    public CatalogDocument Catalog { get; }

    public IReadOnlyList<string> Currencies => _pricing.Currencies;

    /// <summary>Neither artifact carries a product.</summary>
    public bool IsEmpty => Catalog.Products.Count == 0 && _pricing.Products.Count == 0;

    /// <summary>The catalogue's text is another language's, declared untranslated.</summary>
    public bool IsFallbackCopy => Catalog.Products.Count > 0 && !Catalog.Translated;

    /// <summary>The catalogue product with this id (ordinal); null for an empty or unknown id.</summary>
    public CatalogProduct? Product(string? id) =>
        id is { Length: > 0 } ? Catalog.Products.FirstOrDefault(p => p.Id == id) : null;

    /// <summary>The priced product with this id (ordinal); null for an empty or unknown id.</summary>
    public PricingProduct? Priced(string? id) =>
        id is { Length: > 0 } ? _pricing.Products.FirstOrDefault(p => p.Id == id) : null;

    /// <summary>The product's published net figure in the currency (any case), or null.</summary>
    public PublishedPrice? Price(string? id, string currency) =>
        Priced(id)?.Net.FirstOrDefault(n => string.Equals(n.Key, currency, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>The product's production range, when it is well formed.</summary>
    public LeadTimeRange? LeadTime(string? id) =>
        Priced(id)?.LeadTimeDays is { IsWellFormed: true } range ? range : null;
}
