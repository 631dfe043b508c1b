using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using PribeVio.Configurator.Catalog;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace PribeVio.Configurator;

/// <summary>
/// Raised when the configurator's YAML content cannot be read — missing or
/// empty files and malformed YAML. The content is operator-edited, so each
/// consumer owns the failure class that means something for it rather than
/// letting a raw <see cref="InvalidOperationException"/> escape as an untyped
/// 500.
/// </summary>
public sealed class ConfiguratorContentException : InvalidOperationException
{
    public ConfiguratorContentException(string path, string reason, Exception? inner = null)
        : base($"{reason}: {path}", inner)
    {
        Path = path;
        Reason = reason;
    }

    /// <summary>Absolute path of the offending content file.</summary>
    public string Path { get; }
    /// <summary>Why the file could not be used — not found, empty, or malformed.</summary>
    public string Reason { get; }
}

/// <summary>
/// Reads configurator content from a directory — the deployed content path.
/// File names match the published configurator.* endpoints.
/// <para>
/// The structure read by the runtime is <c>configurator.yaml</c> — machines,
/// installation, steps, resolvers, comparisons and the numeric models; the
/// page copy is read per language from <c>configurator.{lang}.yaml</c>.
/// </para>
/// </summary>
public sealed class ConfiguratorDirectorySource : IConfiguratorSource
{
    /// <summary>
    /// One parse per language until ClearCache; a language without its own file is cached under its
    /// own key but holds the default language's content.
    /// </summary>
    public ConfiguratorContent Content(string language) =>
        _content.GetOrAdd(language, lang => Read<ConfiguratorContent>(Localised(StructureFile, lang)));

    /// <summary>
    /// The deployment's vision offer page — the scope the public
    /// welding-camera page carries.
    /// </summary>
    public const string VisionOfferPage = "welding-camera";

    /// <summary>
    /// The PUBLISHED catalogue for a language.
    /// </summary>
    public PublishedCatalog Catalog(string language) => _catalogs.Value.Get(language);

    /// <summary>The localised vision offer page (welding-camera.{lang}.yaml).</summary>
    public OfferContent VisionOffer(string language) =>
        _offers.GetOrAdd(language, lang =>
        {
            // The offer page resolves through the same language fallback as the page copy, so a
            // missing welding-camera.{lang}.yaml reads the English one.
            var path = Localised(VisionOfferPage, lang);
            // The raw mapping is kept with the deserializer so the offer reader can deserialize
            // sections itself.
            var page = new YamlContentPage(path, Read<Dictionary<string, object>>(path), _deserializer);
            return OfferContentReader.Read(page, VisionOfferPage);
        });

    public IVisionPriceList VisionPrices => _prices.Value;

    /// <summary>
    /// Drops every parsed document and swaps the structure to a fresh lazy
    /// instance, so the next read re-reads the files. A read in flight on the
    /// old instance finishes against the old files.
    /// </summary>
    public void ClearCache()
    {
        // The structure is swapped rather than reset, so a reader holding the old lazy finishes
        // against the old files while the next read builds fresh.
        Interlocked.Exchange(ref _structure, NewStructure());
        // The catalogue and price list are not cleared here; they keep their first load.
        _content.Clear();
        _offers.Clear();
        _logger.LogInformation("Configurator content cache cleared; the next read re-reads {Root}", ContentRoot);
    }
    private readonly ILogger _logger;
    private readonly ConcurrentDictionary<string, ConfiguratorContent> _content = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, OfferContent> _offers = new(StringComparer.Ordinal);
    private readonly Lazy<ICatalogService> _catalogs;
    private readonly Lazy<IVisionPriceList> _prices;
    private Lazy<ConfiguratorStructure> _structure;

    public ConfiguratorDirectorySource(string contentRoot, ILoggerFactory logs)
        : this(contentRoot, logs, null, null)
    {
    }

    /// <summary>
    /// Unmatched YAML keys are ignored, so an extra field in operator-edited content does not fail
    /// the load; snake_case keys map onto the PascalCase properties.
    /// </summary>
    private readonly IDeserializer _deserializer = new DeserializerBuilder()
        .WithNamingConvention(UnderscoredNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    public ConfiguratorDirectorySource(
        string contentRoot,
        ILoggerFactory logs,
        ICatalogService? catalogs,
        IVisionPriceList? prices)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(contentRoot);
        ArgumentNullException.ThrowIfNull(logs);
        ContentRoot = Path.GetFullPath(contentRoot);
        _logger = logs.CreateLogger<ConfiguratorDirectorySource>();
        // An injected service is wrapped as already created; otherwise it is built on first use,
        // and PublicationOnly means a failing build is retried on the next access instead of
        // caching the exception.
        _catalogs = catalogs != null ? new Lazy<ICatalogService>(catalogs)
            : new Lazy<ICatalogService>(() => new CatalogService(ContentRoot, logs.CreateLogger<CatalogService>()),
                LazyThreadSafetyMode.PublicationOnly);
        _prices = prices != null ? new Lazy<IVisionPriceList>(prices)
            : new Lazy<IVisionPriceList>(() => new VisionPriceList(ContentRoot, logs.CreateLogger<VisionPriceList>()),
                LazyThreadSafetyMode.PublicationOnly);
        // Created after ContentRoot is set, because the lazy reads ContentRoot when it first runs.
        _structure = NewStructure();
    }

    public string ContentRoot { get; }

    /// <summary>
    /// The machine structure and decision trees (configurator.yaml).
    /// </summary>
    public ConfiguratorStructure Structure => _structure.Value;

    const string StructureFile = "configurator";
    const string DefaultLanguage = "en";

    /// <summary>A missing language file falls back to the default language's file.</summary>
    string Localised(string name, string language)
    {
        var candidate = Path.Combine(ContentRoot, $"{name}.{language}.yaml");
        // Only a missing non-default file falls back; a missing default file is returned as is and
        // then fails in Read as not found.
        return !File.Exists(candidate) && language != DefaultLanguage
            ? Path.Combine(ContentRoot, $"{name}.{DefaultLanguage}.yaml")
            : candidate;
    }

    Lazy<ConfiguratorStructure> NewStructure() =>
        new(() => Read<ConfiguratorStructure>(Path.Combine(ContentRoot, "configurator.yaml")),
            LazyThreadSafetyMode.PublicationOnly);

    /// <summary>
    /// Reads and parses a content file. Missing, empty and malformed files all
    /// surface as <see cref="ConfiguratorContentException"/> — a typed failure
    /// each consumer maps onto its own error class.
    /// </summary>
    T Read<T>(string path) where T : class
    {
        if (!File.Exists(path))
        {
            // No reason names the deployment seam — each consumer carries that
            // context, and this reader does not know who is asking.
            throw new ConfiguratorContentException(path, "Content file not found");
        }
        T? content;
        try
        {
            // Deserializing an empty or comment-only file returns null rather than throwing, which
            // the final line turns into the "empty" failure.
            content = _deserializer.Deserialize<T>(File.ReadAllText(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or YamlException)
        {
            throw new ConfiguratorContentException(path, $"Content file could not be read ({ex.Message})", ex);
        }
        _logger.LogDebug("Loaded configurator content {File}", path);
        return content ?? throw new ConfiguratorContentException(path, "Content file is empty");
    }
}
