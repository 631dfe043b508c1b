using System.Collections.Immutable;
using Microsoft.Extensions.Logging;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace PribeVio.Configurator;

public sealed class VisionPriceList : IVisionPriceList
{
    /// <summary>
    /// Both ERP artifacts must declare exactly this contract. A file that omits `contract` reads it
    /// as 0 and is refused, not read.
    /// </summary>
    private const int SupportedContract = 1;

    private readonly string _authoredPath;
    private readonly string _publishedPath;
    private readonly string _bindingsPath;
    private readonly ILogger _logger;

    /// <summary>
    /// Underscored names map `product_id` to ProductId and `in_catalog` to InCatalog. Unmatched
    /// keys are ignored, so an artifact that adds fields still loads.
    /// </summary>
    private readonly IDeserializer _deserializer = new DeserializerBuilder()
        .WithNamingConvention(UnderscoredNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// Shared empty sets use the same ordinal comparer as loaded ones, so a missing source looks
    /// keys up exactly as a present one does.
    /// </summary>
    private static readonly ImmutableDictionary<string, ProductPricing> NoAuthoredPrices =
        ImmutableDictionary.Create<string, ProductPricing>(StringComparer.Ordinal);

    private static readonly ImmutableDictionary<string, ImmutableDictionary<string, int>> NoPublishedPrices =
        ImmutableDictionary.Create<string, ImmutableDictionary<string, int>>(StringComparer.Ordinal);

    private static readonly ImmutableDictionary<string, string> NoBindings =
        ImmutableDictionary.Create<string, string>(StringComparer.Ordinal);

    // The three figure sets move TOGETHER: a figure set and the bindings that key it must never be
    // read from two different publishes.
    private sealed record Snapshot(
        ImmutableDictionary<string, ProductPricing> Authored,
        ImmutableDictionary<string, ImmutableDictionary<string, int>> Published,
        ImmutableDictionary<string, string> Bindings);

    /// <summary>
    /// Replaced whole and never edited in place: a reader sees one publish or the next, never a
    /// mix.
    /// </summary>
    private Snapshot _snapshot;

    public VisionPriceList(string contentRoot, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(contentRoot);
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Resolved once, so the three paths stay fixed even if the working directory changes
        // later.
        var root = Path.GetFullPath(contentRoot);
        _authoredPath = Path.Combine(root, "pricing.yaml");
        _publishedPath = Path.Combine(root, "generated", "pricing.yaml");
        _bindingsPath = Path.Combine(root, "generated", "skus.yaml");

        // Only the ERP artifacts are softened at startup. A malformed pricing.yaml throws from
        // here and stops the site.
        _snapshot = new Snapshot(LoadAuthored(), LoadPublishedOrEmpty(), LoadBindingsOrEmpty());

        // Not a `??=` fallback to an empty list. `IVisionPriceList.Variants` joins `pricing.yaml`
        // against a figure set: with BOTH sources absent, every product answers null, every line total
        // renders as a dash, and the summary's grand total is a dash too. A site whose every price is
        // missing looks like UNFINISHED PRODUCT DATA — which is exactly what the configurator's static
        // fallbacks do not look like, and exactly what this must refuse to look like. Refuse to start.
        // (ADR-0015.)
        if (_snapshot.Authored.IsEmpty && _snapshot.Published.IsEmpty)
        {
            // Raised only when both are empty. Either source alone is enough to start, even if it
            // is a partial publish.
            throw new ConfiguratorContentException(_publishedPath,
                $"No price source: neither an authored price list at {_authoredPath} nor a published one " +
                $"at {_publishedPath}. The site would render a dash for every product it sells, which " +
                $"reads as unfinished rather than as broken — so it refuses to start instead",
                null);
        }
    }

    /// <summary>
    /// Code that needs bindings and figures to agree must read this once and keep the result, as
    /// Knows and Published do.
    /// </summary>
    private Snapshot Current => Volatile.Read(ref _snapshot);

    public void Reload()
    {
        Snapshot rebuilt;
        try
        {
            // These are the throwing loaders, not the OrEmpty ones. A bad artifact on reload must
            // keep the old figures, not swap in an empty set that silently drops every published
            // price.
            rebuilt = new Snapshot(LoadAuthored(), LoadPublished(), LoadBindings());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Re-reading the price lists failed; KEEPING THE PREVIOUS FIGURES, which are now stale. " +
                "Authored: {Authored}. Published: {Published}.",
                _authoredPath, _publishedPath);
            return;
        }

        // Swapped only after all three loads succeeded, so a partial rebuild is never visible.
        Interlocked.Exchange(ref _snapshot, rebuilt);
        _logger.LogInformation(
            "Price lists re-read on the ERP's signal: {Authored} authored sku(s), {Published} published " +
            "product(s), {Bindings} published binding(s).",
            rebuilt.Authored.Count, rebuilt.Published.Count, rebuilt.Bindings.Count);
    }

    public bool Knows(string sku)
    {
        // A sku counts as known through either source, even when neither carries a figure for it.
        var snapshot = Current;
        return snapshot.Bindings.ContainsKey(sku) || snapshot.Authored.ContainsKey(sku);
    }

    // Both figure sources answer for the same product under the same id — the publish is derived FROM
    // pricing.yaml, so there is one product id per product and no second mapping to drift apart. A
    // published binding wins over the authored mapping: the artifact is what the ERP resolved `sku`
    // to, and a catalog that moved a sku to another product must be priced AS that product.
    public string? GetProductId(string sku) => ProductIdFor(Current, sku);

    /// <summary>
    /// The binding is checked first. An authored entry whose product is empty yields null, the same
    /// as an unknown sku.
    /// </summary>
    private static string? ProductIdFor(Snapshot snapshot, string sku) =>
        snapshot.Bindings.TryGetValue(sku, out var productId)
            ? productId
            : snapshot.Authored.TryGetValue(sku, out var authored) && authored.Product is { Length: > 0 } id
                ? id
                : null;

    // The ERP's figure when one is published for the product in that currency. Absent otherwise —
    // an ERP of an older contract, a partial publish, a sku bound to no product, or an entitlement
    // default (`stripe`) nobody publishes. These are the authored whole numbers.
    public int GetRawPriceIn(string product, string? currency)
    {
        // The published figure comes first. It answers even for a currency the authored list
        // cannot quote; the throw below is reached only when the ERP has no figure.
        if (Published(product, (currency ?? "").ToUpperInvariant()) is { } figure) return figure;

        // A product in neither source prices as 0 instead of throwing, whatever the currency.
        if (!Current.Authored.TryGetValue(product, out var entry)) return 0;

        // A null currency becomes "" and throws here whenever an authored entry exists.
        return (currency ?? "").ToUpperInvariant() switch
        {
            "PLN" => entry.Pln,
            "EUR" => entry.Eur,
            "USD" => entry.Usd,
            _ => throw new InvalidOperationException(
                $"pricing.yaml is quoted in PLN, EUR and USD; '{currency}' is none of them. A total in a " +
                $"currency nobody asked for is worse than no total."),
        };
    }

    // The charged total for `periodsPerInvoice` periods at the rate `rateSku`. Computed from whichever
    // figures the per-sku methods return — their PUBLISHED whole-number figures when the ERP carries
    // them, otherwise `pricing.yaml`'s whole numbers — rather than multiplied from `pricing.yaml`'s
    // `usd` base and converted (ADR 0015 addendum A1): a billed period's displayed price and the period
    // it was billed for are charged and counted in the SAME currency. `InvoiceTotal` is `RecurringLine`'s
    // own invariant `Money` arithmetic: exact half-cent multiples of the whole-number figure — so
    // `Math.Round(decimal, MidpointRounding.AwayFromZero)` loses nothing and the `int` return type is kept.
    public int GetInvoiceRawPriceIn(string rateSku, int periodsPerInvoice, string? currency) =>
        (int)Math.Round(
            new RecurringLine(GetRawPriceIn(rateSku, currency), periodsPerInvoice).Invoice,
            MidpointRounding.AwayFromZero);

    // One instalment of the total sku `totalSku`, as a whole number. Floor-rounded by policy — the
    // overshoot is paid in the last instalment — so the figure may not multiply back to the total
    // (ADR 0015). Logged, because a price whose own presentation contradicts it is the mark of a
    // price nobody governs — and because a figure that DOES divide exactly (10000 at 4) prints four
    // times, as 2500: that is not a defect, and it must look like the policy and not like one.
    public int GetInstalmentRawPriceIn(string totalSku, int instalments, string? currency)
    {
        var plan = new InstalmentPlan(GetRawPriceIn(totalSku, currency), instalments);

        // This logs on every call that prices an inexact plan, not once per sku.
        if (!plan.IsExact)
        {
            _logger.LogWarning(
                "{Sku} at {Total} does not divide into {Count} equal instalments; the page will print a " +
                "rounded figure that does not multiply back to the total.",
                totalSku, GetRawPriceIn(totalSku, currency), instalments);
        }

        return (int)Math.Round(plan.Each, MidpointRounding.AwayFromZero);
    }

    private int? Published(string product, string currency)
    {
        var snapshot = Current;
        var id = ProductIdFor(snapshot, product);
        return id is not null
            && snapshot.Published.TryGetValue(id, out var net)
            && net.TryGetValue(currency, out var figure)
                ? figure
                : null;
    }

    private ImmutableDictionary<string, ProductPricing> LoadAuthored()
    {
        if (!File.Exists(_authoredPath))
        {
            return NoAuthoredPrices;
        }

        // A document that deserializes to null, such as an empty file, throws here instead of
        // reading as no prices.
        var raw = _deserializer.Deserialize<Dictionary<string, ProductPricing>>(
            File.ReadAllText(_authoredPath))
            ?? throw new InvalidOperationException($"Failed to parse {_authoredPath}");

        var builder = ImmutableDictionary.CreateBuilder<string, ProductPricing>(StringComparer.Ordinal);
        foreach (var (sku, productPricing) in raw)
        {
            builder[sku] = productPricing;
        }
        return builder.ToImmutable();
    }

    private ImmutableDictionary<string, ImmutableDictionary<string, int>> LoadPublishedOrEmpty()
    {
        try
        {
            return LoadPublished();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "The ERP's published price list at {Path} could not be read AT STARTUP; every sku falls back " +
                "to its authored figure until the next publish. The site starts — a malformed artifact " +
                "written by another container must not be able to stop this one.",
                _publishedPath);
            return NoPublishedPrices;
        }
    }

    private ImmutableDictionary<string, ImmutableDictionary<string, int>> LoadPublished()
    {
        if (!File.Exists(_publishedPath))
        {
            return NoPublishedPrices;
        }

        var document = _deserializer.Deserialize<PublishedPricing>(File.ReadAllText(_publishedPath));

        // A null document skips this check and yields no prices. A document without `contract`
        // reads as 0 and is refused.
        if (document is { Contract: var contract } && contract != SupportedContract)
        {
            throw new InvalidOperationException(
                $"{_publishedPath} declares contract {contract}; this site understands " +
                $"{SupportedContract}. Refusing to read prices out of an artifact whose " +
                $"format it does not know — a mis-parsed price is worse than an absent one.");
        }

        var builder = ImmutableDictionary.CreateBuilder<string, ImmutableDictionary<string, int>>(StringComparer.Ordinal);

        foreach (var product in document?.Products ?? new List<PublishedProduct>())
        {
            // Ids compare ordinally, so they must match the authored `product` and the bindings'
            // product_id exactly.
            if (product.Id is not { Length: > 0 }) continue;
            if (product.Net is null) continue;                     // a price-less product is skipped, never zero

            // Currency keys match in any case, so "pln" and "PLN" share one slot, and the later of
            // the two overwrites the earlier.
            var figures = ImmutableDictionary.CreateBuilder<string, int>(StringComparer.OrdinalIgnoreCase);

            foreach (var (currency, figure) in product.Net)
            {
                // Authoritative. Decimal amount, no hidden scaling (ADR 0015): 34900 IS 34900.00.
                if (!Money.TryParse(figure?.Amount, System.Globalization.CultureInfo.InvariantCulture, out var value)) continue;
                    // An unparseable figure is absent, not zero; the sku falls back to the authored
                    // whole number.

                figures[currency] = (int)Math.Round(value, MidpointRounding.AwayFromZero);
            }

            // A product with no parseable figure is left out, so its skus fall back to the
            // authored list instead of pricing at nothing.
            if (figures.Count > 0) builder[product.Id] = figures.ToImmutable();
        }

        return builder.ToImmutable();
    }

    private ImmutableDictionary<string, string> LoadBindingsOrEmpty()
    {
        try
        {
            return LoadBindings();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "The ERP's sku bindings at {Path} could not be read AT STARTUP; falling back to the " +
                "bindings in the authored price list. The site starts.",
                _bindingsPath);
            return NoBindings;
        }
    }

    private ImmutableDictionary<string, string> LoadBindings()
    {
        if (!File.Exists(_bindingsPath))
        {
            return NoBindings;
        }

        var document = _deserializer.Deserialize<PublishedSkus>(File.ReadAllText(_bindingsPath));

        // This is the same contract gate as the price list. A null document gives no bindings.
        if (document is { Contract: var contract } && contract != SupportedContract)
        {
            throw new InvalidOperationException(
                $"{_bindingsPath} declares contract {contract}; this site understands " +
                $"{SupportedContract}. Refusing to bind skus to products through a " +
                $"format it does not know.");
        }

        var builder = ImmutableDictionary.CreateBuilder<string, string>(StringComparer.Ordinal);
        var out_of_catalog = 0;

        foreach (var (sku, binding) in document?.Skus ?? new Dictionary<string, PublishedSkuBinding>())
        {
            var productId = binding?.ProductId;
            // A null or empty binding is skipped, so the sku resolves through its authored entry
            // instead.
            if (productId is not { Length: > 0 }) continue;

            // Out-of-catalog bindings are still kept. They decide the product id even though no
            // figure is published under it.
            builder[sku] = productId;

            if (binding?.InCatalog == false) out_of_catalog++;
        }

        if (out_of_catalog > 0)
        {
            _logger.LogWarning(
                "{Count} of {Total} published sku binding(s) name a product this artifact set does not " +
                "carry (in_catalog: false). Those skus are bound but have no ERP figure, so they price " +
                "from the authored list until the ERP publishes them.",
                out_of_catalog, builder.Count);
        }

        return builder.ToImmutable();
    }

    // ---- The authored price list's own shape. ----------------------------------------------------
    private sealed class ProductPricing
    {
        /// <summary>
        /// An authored currency left out of the YAML reads as 0, and that 0 is returned as a real
        /// price.
        /// </summary>
        public int Usd { get; set; }
        public int Pln { get; set; }
        public int Eur { get; set; }
        /// <summary>
        /// Empty means unmapped: ProductIdFor treats it as no product.
        /// </summary>
        public string Product { get; set; } = "";
    }

    // ---- The published artifact's own contract (ADR 0015). -------------------------------------
    private sealed class PublishedPricing
    {
        public int Contract { get; set; }
        public List<PublishedProduct> Products { get; set; } = new();
    }

    private sealed class PublishedSkus
    {
        public int Contract { get; set; }

        // The artifact keys bindings by `Sku::key()` and never by dimension NAMES, so a rebind through
        // swap_when is carried here without any service change (ADR 0019 A1).
        public Dictionary<string, PublishedSkuBinding>? Skus { get; set; }
    }

    private sealed class PublishedSkuBinding
    {
        // Required. A binding that names no product is not a product to price, and is never a zero.
        public string ProductId { get; set; } = "";

        // Declared so `false` is not merely tolerated but LOGGED above.
        public bool InCatalog { get; set; } = true;
    }

    private sealed class PublishedProduct
    {
        public string Id { get; set; } = "";
        public Dictionary<string, PublishedFigure>? Net { get; set; }
    }

    private sealed class PublishedFigure
    {
        public string Amount { get; set; } = "";
        public string Origin { get; set; } = "";
    }
}
