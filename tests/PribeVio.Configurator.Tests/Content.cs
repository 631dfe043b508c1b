/*
 * Test helpers that read the configurator content the way the site does and build results from a
 * query string. Copy clones the shipped content tree into a fresh temporary folder and applies
 * text edits, and Content wraps either tree in a ConfiguratorDirectorySource. Select parses the
 * query, Vision prices it and Quote builds the full station. Site hosts the real app, optionally
 * over an edited copy, and returns pages as plain text.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging.Abstractions;

namespace PribeVio.Configurator.Tests;

/// <summary>The shipped content (src/content), or an edited copy of it, read as the site reads it.</summary>
public sealed class Content
{
    /// <summary>
    /// Resolved once, on first use of the class; if no ancestor holds src/content, every test
    /// touching Content fails with the thrown exception.
    /// </summary>
    public static readonly string Shipped = FindShipped();

    /// <summary>
    /// A null root means the shipped tree, which read-only tests share.
    /// </summary>
    public Content(string? root = null) => Source = new(root ?? Shipped, NullLoggerFactory.Instance);

    public ConfiguratorDirectorySource Source { get; }

    /// <summary>A copy of the shipped content with each edit (file, text, replacement) applied.</summary>
    public static string Copy(params (string File, string Old, string New)[] edits)
    {
        // Each call gets its own temporary folder, so edits in one test cannot leak into another.
        var root = Directory.CreateTempSubdirectory("configurator-").FullName;
        foreach (var file in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
        {
            // The relative layout is kept so files such as generated/pricing.yaml land where the
            // source looks for them.
            var target = Path.Combine(root, Path.GetRelativePath(Shipped, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        // Edits run after the whole tree is copied; each file path is relative to the copy's root.
        foreach (var (file, old, replacement) in edits) Edit(Path.Combine(root, file), old, replacement);
        return root;
    }

    public static void Edit(string path, string old, string replacement)
    {
        var text = File.ReadAllText(path);
        // An edit whose old text no longer occurs fails here instead of leaving the content
        // silently unchanged. Replace then swaps every occurrence, not just the first.
        Assert.Contains(old, text);
        File.WriteAllText(path, text.Replace(old, replacement));
    }

    public StationSelection Select(string query = "", string language = "en") =>
        StationSelection.Parse(new QueryCollection(QueryHelpers.ParseQuery(query)), Source.Structure, language);

    public VisionQuote Vision(string query = "", string language = "en") =>
        VisionQuote.Build(Source.VisionOffer(language), Select(query, language), Source.VisionPrices, Source.Structure);

    /// <summary>
    /// Select runs here and again inside Vision, so the quote and its vision part parse the same
    /// query independently. NoImages means no product gets an image.
    /// </summary>
    public StationQuote Quote(string query = "", string language = "en") =>
        new StationBuilder(NullLogger<StationBuilder>.Instance, new NoImages()).Build(Select(query, language),
            Source.Structure, Source.Content(language), Source.Catalog(language), Vision(query, language));

    private static string FindShipped()
    {
        // Walks up from the test output folder until a directory containing src/content is found.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "src", "content"))) return Path.Combine(dir.FullName, "src", "content");
        throw new DirectoryNotFoundException("src/content");
    }

    private sealed class NoImages : IProductImageLocator
    {
        public string? Find(string? productId) => null;
    }
}

/// <summary>The site as the README starts it, over the shipped content or a copy of it.</summary>
public sealed class Site : WebApplicationFactory<Program>
{
    public string? DocsPath { get; init; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Only a set DocsPath overrides the Content:DocsPath setting; otherwise the app's own
        // configuration stands.
        if (DocsPath is not null) builder.UseSetting("Content:DocsPath", DocsPath);
    }

    /// <summary>What the buyer reads on a page: its text, tags dropped, spaces folded.</summary>
    public async Task<string> Text(string url)
    {
        var html = await CreateClient().GetStringAsync(url);
        // Tags become spaces first so text from adjacent elements stays apart, then entities are
        // decoded, then whitespace runs fold to one space. In .NET, \s also matches a decoded
        // no-break space, so a figure grouped with one, such as "37 850 PLN", is matched with a
        // plain space.
        return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")), @"\s+", " ");
    }
}
