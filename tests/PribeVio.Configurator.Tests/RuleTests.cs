/*
 * Tests for the structure's rules and the shared text helpers. The binding sweep runs against the
 * shipped catalogue in both languages, then against a copy broken in three ways, each reported as
 * "where: why". Currency choice is checked per language, and the Money, VendorCopy, CopyMarkup and
 * VisionWindow helpers are checked on hand-built inputs.
 */
using PribeVio.Configurator.Catalog;

namespace PribeVio.Configurator.Tests;

/// <summary>The structure's binding sweep and currency offer, and the text helpers every surface shares.</summary>
public class RuleTests
{
    [Fact]
    public void Unresolved_bindings_name_an_unknown_id_a_wrong_role_and_half_a_grid_cell()
    {
        var shipped = new Content().Source;
        // Guards the shipped content itself: both language catalogues must bind every product
        // reference.
        Assert.Empty(shipped.Structure.UnresolvedProductBindings(shipped.Catalog("en")));
        Assert.Empty(shipped.Structure.UnresolvedProductBindings(shipped.Catalog("pl")));

        // Three edits: an unknown product id, a torch variant bound to a cobot-role product, and a
        // camera grid cell losing its length.
        var broken = new Content(Content.Copy(
            ("configurator.yaml", "product: cobot-wa16", "product: cobot-wa99"),
            ("configurator.yaml", "{ key: bent, product: torch-bent }", "{ key: bent, product: cobot-wa10 }"),
            ("configurator.yaml", "        optic: narrow\n        length: long\n", "        optic: narrow\n"))).Source;
        var found = broken.Structure.UnresolvedProductBindings(broken.Catalog("en")).Select(u => $"{u.Where}: {u.Why}").ToList();

        Assert.Contains("steps[cobot].wa16.spec_product: no such product in the published catalogue", found);
        Assert.Contains("torch.variants[bent].product: carries role 'cobot', not 'accessory'", found);
        // Only the start of the grid-cell message is pinned.
        Assert.Contains(found, f => f.StartsWith("steps[camera].narrow_long: declares only one of optic/length"));
    }

    [Fact]
    public void A_requested_currency_is_kept_only_where_the_language_offers_it()
    {
        var structure = new Content().Source.Structure;

        // Matching ignores case and returns the upper-case code; an unoffered or null request
        // falls back to the language default, and Polish does not offer USD.
        Assert.Equal("USD", structure.CurrencyFor("en").Normalise("usd"));
        Assert.Equal("EUR", structure.CurrencyFor("en").Normalise("CHF"));
        Assert.Equal("EUR", structure.CurrencyFor("de").Normalise(null));
        Assert.Equal("PLN", structure.CurrencyFor("pl").Normalise("USD"));
    }

    [Fact]
    public void Money_is_shown_in_each_language_and_currency_its_own_way()
    {
        // 1234.5 rounds to 1,235, so the half does not go to the even neighbour. USD in English
        // takes a leading symbol; other codes are written after the figure.
        Assert.Equal("$1,235", Money.Format(1234.5m, "usd", "en"));
        // Polish groups thousands with a no-break space, German with a dot.
        Assert.Equal("1\u00A0234 EUR", Money.Format(1234m, "EUR", "pl"));
        Assert.Equal("1.234 CHF", Money.Format(1234m, "chf", "de"));
        // FormatPrecise keeps two decimals, with the language's decimal comma.
        Assert.Equal("1\u00A0234,50 PLN", Money.FormatPrecise(1234.5m, "PLN", "pl"));
    }

    [Fact]
    public void A_vendor_claim_is_stripped_longest_first_with_its_dangling_separator()
    {
        // "certified for every robot" matches the capitalised claim, so case is ignored. The
        // longer claim is removed whole with the ", " before it, and the flag reports that
        // something was removed.
        Assert.Equal(("Arm for welding cells.", true),
            VendorCopy.Sanitise("Arm for welding cells, certified for every robot.", ["every robot", "Certified for every robot"]));
        // With no claim present the text is only trimmed and the flag is false.
        Assert.Equal(("Plain text, kept", false), VendorCopy.Sanitise("  Plain text, kept ", ["absent"]));
        // A long run of separators before a letter is left as it is, and at once.
        var run = Task.Run(() => VendorCopy.Sanitise("Arm ACME " + new string('-', 40) + "x", ["ACME"]));
        Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
        // Only "ACME " goes; the run of dashes stays.
        Assert.Equal(("Arm " + new string('-', 40) + "x", true), run.Result);
    }

    [Fact]
    public void Copy_markup_encodes_first_then_bolds_paired_markers_and_fills_figures()
    {
        const string strong = "<strong class=\"font-semibold text-rw-text\">";

        // The text is HTML-encoded before bolding, so "<i>" is escaped while the inserted strong
        // tags are not.
        Assert.Equal($"a {strong}b</strong> &lt;i&gt;", CopyMarkup.ToHtml("a **b** <i>"));
        // An opening marker with no closing one still bolds to the end of the text.
        Assert.Equal($"{strong}open</strong>", CopyMarkup.ToHtml("**open"));
        Assert.Equal("<b class=\"x\">5</b> days", CopyMarkup.WithFigures("{0} days", ["5"], "x"));
        // A placeholder with no matching figure is left as written.
        Assert.Equal("{1} days", CopyMarkup.WithFigures("{1} days", ["5"], "x"));
    }

    [Fact]
    public void The_vision_window_skips_a_pair_a_product_lacks_and_discloses_nothing_without_a_template()
    {
        // A numerical feature in amperes whose canonical value is a range; a trailing "+" marks an
        // open upper end.
        CatalogFeature Range(string key, string canonical) =>
            new() { Key = key, Name = key, Kind = ModelingEvolution.PropertyKinds.PropertyKindRef.Read("numerical"), Unit = "A", Canonical = canonical };
        var camera = new CatalogProduct { Features = [Range("tested", "30..400")] };
        var machine = new CatalogProduct { Features = [Range("range", "30..500+")] };
        var content = new ConfiguratorContent { Labels = { VisionTestedTo = "up to {0}" } };
        // The first pair names a camera feature the product lacks, so it is skipped and the second
        // pair decides.
        FeatureComparison[] pairs = [new() { Camera = "missing", Machine = "range" }, new() { Camera = "tested", Machine = "range" }];

        // The camera's "30..400" against the machine's "30..500+" is disclosed through the
        // template as the camera's 400, joined to its unit by a no-break space.
        Assert.Equal("up to 400\u00A0A", VisionWindow.Disclosure(camera, machine, content, pairs)!.Text);
        // Without the VisionTestedTo template nothing is disclosed.
        Assert.Null(VisionWindow.Disclosure(camera, machine, new ConfiguratorContent(), pairs));
    }
}
