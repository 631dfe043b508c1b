using System.Collections.Concurrent;
using System.Linq;
using ModelingEvolution.PropertyKinds;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace PribeVio.Configurator.Catalog;

/// <summary>
/// Reads the catalog and pricing artifacts the ERP publishes
/// (<c>{docs path}/generated/</c>): the per-language identity catalog and the
/// unified pricing artifact. Synchronous by design.
/// </summary>
public sealed class CatalogService : ICatalogService
{
    /// <summary>
    /// Artifacts are read from this subfolder of the docs path.
    /// </summary>
    private const string GeneratedDirectory = "generated";
    private const string PricingFileName = "pricing.yaml";
    private const int SupportedContract = 1;

    private readonly IDeserializer _deserializer;
    private readonly string _generatedPath;
    private readonly ILogger<CatalogService> _logger;

    public CatalogService(
        IConfiguration configuration,
        IWebHostEnvironment environment,
        ILogger<CatalogService> logger)
        : this(ResolveDocsPath(configuration, environment), logger)
    {
    }

    /// <summary>
    /// Language keys ignore case, so "EN" and "en" share one entry and one load.
    /// </summary>
    private readonly ConcurrentDictionary<string, PublishedCatalog> _cache =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Test seam: points at a generated directory directly.</summary>
    public CatalogService(string contentRoot, ILogger<CatalogService> logger)
    {
        // Rejects an empty root before GetFullPath would turn it into the working directory.
        ArgumentException.ThrowIfNullOrWhiteSpace(contentRoot);
        _logger = logger;
        _generatedPath = Path.Combine(Path.GetFullPath(contentRoot), GeneratedDirectory);
        // The ERP writes snake_case keys and value kinds as tokens; both are reconciled here in
        // the deserializer rather than by renaming the model's members.
        _deserializer = new DeserializerBuilder()
            .WithNamingConvention(UnderscoredNamingConvention.Instance)
            .WithTypeConverter(new PropertyKindYamlConverter())
            .IgnoreUnmatchedProperties()
            .Build();
        _logger.LogInformation("Catalog artifacts path: {Path}", _generatedPath);
    }

    internal static string ResolveDocsPath(IConfiguration configuration, IWebHostEnvironment environment)
    {
        var path = configuration.GetValue<string>("Content:DocsPath")
                   ?? throw new InvalidOperationException("Content:DocsPath is required");
        // A relative docs path resolves against the host's content root, not the process working
        // directory.
        return Path.IsPathRooted(path) ? path : Path.GetFullPath(Path.Combine(environment.ContentRootPath, path));
    }

    /// <summary>
    /// One cache entry per language, kept until <see cref="ClearCache"/>.
    /// </summary>
    public PublishedCatalog Get(string language) => _cache.GetOrAdd(language, Load);

    /// <summary>Drops the process-local load on the ERP's signal. Every language rebuilds on
    /// next read.</summary>
    public void ClearCache()
    {
        _cache.Clear();
        _logger.LogInformation("Catalog artifact cache cleared on the ERP's signal; the next read re-reads the files.");
    }

    private PublishedCatalog Load(string language)
    {
        // The language is placed straight into the file name; the pricing file is shared by all
        // languages and read again for each.
        var catalog = Read<CatalogDocument>(Path.Combine(_generatedPath, $"catalog.{language}.yaml"));
        var pricing = Read<PricingDocument>(Path.Combine(_generatedPath, PricingFileName));

        // Returns the empty catalogue only when both files are absent or unreadable; one file
        // alone still yields a usable catalogue.
        if (catalog is null && pricing is null)
        {
            _logger.LogWarning(
                "No published catalog for language {Language}: neither catalog.{Language}.yaml nor {Pricing} is present under {Path}. The configurator will render its authored copy and quote nothing.",
                language,
                language,
                PricingFileName,
                _generatedPath);
            return PublishedCatalog.Empty;
        }

        // A file this build does not understand is dropped whole, not
        // partially read: a half-parsed catalog would inherit the mistake.
        if (catalog is not null && !IsSupported(catalog.Contract, $"catalog.{language}.yaml"))
            catalog = null;
        if (pricing is not null && !IsSupported(pricing.Contract, PricingFileName))
            pricing = null;

        // Unknown kinds are reported only for a catalogue that passed the contract check.
        if (catalog is not null)
            ReportUnknownKinds(catalog, language);

        var effectiveCatalog = catalog ?? new CatalogDocument { Language = language };
        var published = new PublishedCatalog(effectiveCatalog, pricing ?? new PricingDocument());
        _logger.LogInformation(
            "Published catalog loaded for {Language}: {Products} products, {Priced} priced, currencies [{Currencies}], as of {AsOf}, translated={Translated}",
            language,
            catalog?.Products.Count ?? 0,
            pricing?.Products.Count ?? 0,
            string.Join(", ", published.Currencies),
            catalog?.AsOf ?? "-",
            catalog?.Translated ?? false);
        return published;
    }

    /// <summary>
    /// An unknown value kind is <i>loud</i> here, not silent. The rows still render — display
    /// text is the ERP's own — but they cannot be compared or faceted.
    /// </summary>
    private void ReportUnknownKinds(CatalogDocument catalog, string language)
    {
        // Groups by the unread token, so each unknown kind is logged once with its row count.
        List<IGrouping<string, CatalogFeature>> unknown = catalog.Products
            .SelectMany(p => p.Features)
            .Where(f => !f.Kind.IsKnown)
            .GroupBy(f => f.Kind.Token, StringComparer.Ordinal)
            .ToList();

        if (unknown.Count == 0) return;

        _logger.LogWarning(
            "catalog.{Language}.yaml names {Count} value kind(s) this build does not know: {Detail}. Those rows still render the ERP's own display text but cannot be compared or faceted — the site is behind the ERP and needs redeploying against a newer ModelingEvolution.PropertyKinds.",
            language,
            unknown.Count,
            string.Join("; ", unknown.Select(g => $"'{g.Key}' on {g.Count()} row(s), e.g. feature type {g.First().Key}")));
    }

    private bool IsSupported(int contract, string fileName)
    {
        if (contract == SupportedContract) return true;
        _logger.LogError(
            "Artifact {File} declares contract {Contract}; this site understands {Supported}. Ignoring the file rather than mis-reading it — prices would be the thing misread.",
            fileName,
            contract,
            SupportedContract);
        return false;
    }

    /// <returns>The parsed document, or <c>null</c> when the file is absent or malformed.</returns>
    private T? Read<T>(string path) where T : class
    {
        // A missing file logs only at debug level; absence is an expected state.
        if (!File.Exists(path))
        {
            _logger.LogDebug("Catalog artifact not present: {Path}", path);
            return null;
        }
        // Any parse failure, including a malformed YAML, is logged and read as absent, so one bad
        // file never fails the request.
        try
        {
            return _deserializer.Deserialize<T>(File.ReadAllText(path));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to parse catalog artifact {Path}", path);
            return null;
        }
    }
}
