namespace PribeVio.Configurator;

// Field-level edits applied to descriptions.
public sealed class VendorCopyRules
{
    /// <summary>
    /// Phrases removed from description text.
    /// </summary>
    public List<string> StripPhrases { get; set; } = [];
}
