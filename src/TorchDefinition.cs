namespace PribeVio.Configurator;

// -- Torch add-on ---------------------------------------------------------

public sealed class TorchDefinition
{
    public string Key { get; set; } = "torch";
    public List<TorchVariantDefinition> Variants { get; set; } = [];
    public TorchAngleDefinition Angle { get; set; } = new();
    /// <summary>
    /// Any non-blank text counts as a declared content price, which turns IsOn off and
    /// DeclaresTwoPrices on.
    /// </summary>
    public string NetPln { get; set; } = "";

    // The declared torch variants: those with both a key and a product.
    public IEnumerable<TorchVariantDefinition> DeclaredVariants
        => Variants.Where(v => v.Key is { Length: > 0 } && v.Product is { Length: > 0 });

    // True for a torch that declares its content price.
    public bool DeclaresContentPrice => !string.IsNullOrWhiteSpace(NetPln);

    // Declared variants and no content price.
    public bool IsOn => DeclaredVariants.Any() && !DeclaresContentPrice;

    // Declared variants together with a content price.
    public bool DeclaresTwoPrices => DeclaredVariants.Any() && DeclaresContentPrice;

    public TorchVariantDefinition? Variant(string? key)
        => key is { Length: > 0 }
            ? DeclaredVariants.FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase))
            : null;

    // Only the declared variants the catalogue prices. A variant priced on request
    // or with no available price is not offered.
    public IReadOnlyList<TorchVariantDefinition> Offered(Catalog.PublishedCatalog catalog) => DeclaredVariants.Where(v =>
    {
        // Both the catalogue product and its priced entry must exist; a variant missing from
        // either is dropped.
        var p = catalog.Product(v.Product);
        return p is { PriceOnRequest: false } && catalog.Priced(v.Product) is { } priced &&
               priced.Net.Values.Any(q => q.IsAvailable);
    }).ToList();
}

public sealed class TorchVariantDefinition
{
    public string Key { get; set; } = "";
    public string? Product { get; set; }
}

// Up/Down torch angle bounds.
public sealed class TorchAngleDefinition
{
    public int Default { get; set; }
    public int Min { get; set; }
    public int Max { get; set; }

    /// <summary>
    /// Inclusive on both ends; Default is not checked against the bounds here.
    /// </summary>
    public bool Accepts(int degrees) => degrees >= Min && degrees <= Max;
}
