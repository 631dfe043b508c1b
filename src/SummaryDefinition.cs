using System.Text;
using System.Text.Encodings.Web;

namespace PribeVio.Configurator;

public sealed class SummaryDefinition
{
    // The identity keys of each role.
    public Dictionary<string, List<string>> Identity { get; set; } = [];

    public Dictionary<string, string> KnownIdentityGaps { get; set; } = [];

    /// <summary>
    /// A null or empty role, or one with no entry, gives an empty list rather than null.
    /// </summary>
    public IReadOnlyList<string> IdentityKeys(string? role)
        => role is { Length: > 0 } && Identity.TryGetValue(role, out var keys) ? keys : [];
}

// Buyer-copy helpers.
public static class CopyMarkup
{
    // `**bold**` authoring → plain HTML: the copy is html-encoded first (nothing else
    // becomes markup), then `**…**` pairs become <strong>. A single asterisk renders
    // as a literal.
    public static string ToHtml(string? text)
    {
        if (string.IsNullOrEmpty(text)) return "";
        var encoded = HtmlEncoder.Default.Encode(text);
        var sb = new StringBuilder(encoded.Length);
        var open = false;
        for (var i = 0; i < encoded.Length; i++)
        {
            // Markers are found after encoding, and the encoder leaves '*' as is, so only authored
            // asterisks pair up. Example: "a***b" gives "a<strong>*b</strong>".
            if (i + 1 < encoded.Length && encoded[i] == '*' && encoded[i + 1] == '*')
            {
                sb.Append(open ? "</strong>" : "<strong class=\"font-semibold text-rw-text\">");
                open = !open;
                // Skip the second asterisk of the pair.
                i++;
                continue;
            }

            sb.Append(encoded[i]);
        }

        // An unclosed marker is closed at the end.
        if (open) sb.Append("</strong>");
        return sb.ToString();
    }

    // A sentence authored as a format template (`{0}`, `{1}`) with its figures filled
    // in: the template is encoded once and each figure is encoded and wrapped in a
    // <b> span. A template that does not format is returned encoded, as a literal.
    public static string WithFigures(string? template, string[] figures, string figureClass = "font-mono font-semibold text-rw-text")
    {
        if (string.IsNullOrEmpty(template)) return "";
        // Each figure is encoded before formatting, so a figure containing braces or markup cannot
        // alter the template.
        var args = new object[figures.Length];
        for (var i = 0; i < figures.Length; i++)
            args[i] = "<b class=\"" + HtmlEncoder.Default.Encode(figureClass) + "\">" + HtmlEncoder.Default.Encode(figures[i]) + "</b>";
        try
        {
            // Encoding leaves '{', '}' and digits as they are, so placeholders survive into the
            // encoded template.
            return string.Format(HtmlEncoder.Default.Encode(template), args);
        }
        catch (FormatException)
        {
            // Thrown for a malformed brace or a placeholder index beyond the figures supplied.
            return HtmlEncoder.Default.Encode(template);
        }
    }
}
