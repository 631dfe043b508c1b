using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PribeVio.Configurator;

/// <summary>
/// Removes unwanted phrases from marketing copy.
/// The result is returned together with a flag that says whether anything was removed.
/// </summary>
public static class VendorCopy
{
    /// <summary>
    /// Trailing run of dashes, middots, commas, colons or semicolons before punctuation, a closing
    /// parenthesis or the end of the text.
    /// </summary>
    private static readonly Regex DanglingSeparators = new(
        @"[ \t]*[—–\-·,:;][—–\-·,:; \t]*(?=[.,;)]|$)", RegexOptions.Compiled);

    private static readonly Regex ExcessWhitespace = new(@"[ \t]{2,}", RegexOptions.Compiled);

    public static (string Text, bool Stripped) Sanitise(
        string? description,
        IReadOnlyList<string> stripPhrases)
    {
        // Null, empty or whitespace-only input yields an empty string and no strip.
        if (string.IsNullOrWhiteSpace(description))
            return ("", false);

        var text = description;
        var stripped = false;

        // Longest first: dropping a short phrase can leave the tail of a longer one behind.
        foreach (var phrase in stripPhrases.OrderByDescending(p => p?.Length ?? 0))
        {
            // Blank phrases are skipped; removing an empty phrase would loop forever.
            if (string.IsNullOrWhiteSpace(phrase))
                continue;

            var at = text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase);
            // Searches again from the start after each removal, since joining the two sides can
            // form a new match.
            while (at >= 0)
            {
                text = text.Remove(at, phrase.Length);
                stripped = true;
                at = text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase);
            }
        }

        // Untouched text keeps its own separators and spacing; only the trim applies.
        if (!stripped)
            return (text.Trim(), false);

        // What is left may be ended by a dash, a comma or a middot that led into the removed
        // phrase.
        text = DanglingSeparators.Replace(text, "");
        // Removal leaves double spaces, e.g. "fast  torch" becomes "fast torch".
        text = ExcessWhitespace.Replace(text, " ");
        return (text.Trim(), true);
    }
}
