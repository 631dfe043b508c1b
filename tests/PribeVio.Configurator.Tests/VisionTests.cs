/*
 * Tests of the vision price list, the vision quote and the vision offer's validation on the
 * shipped content or edited copies. Published pricing overrides authored prices, but only under
 * the expected contract, both when the source is built and on Reload, where a refused file keeps
 * the last accepted figures. Each broken offer rule is checked to fail with its own message.
 */
namespace PribeVio.Configurator.Tests;

/// <summary>The vision price list, the vision quote and the offer's own rules.</summary>
public class VisionTests
{
    private static readonly Content Shipped = new();

    [Fact]
    public void A_published_figure_wins_over_the_authored_one_through_its_binding()
    {
        var prices = Shipped.Source.VisionPrices;

        // A SKU resolves to the catalogue product id whose published price is used.
        Assert.Equal("vis-camera-short", prices.GetProductId("VIS-CAM-S"));
        Assert.Equal(4600, prices.GetRawPriceIn("VIS-CAM-S", "EUR")); // authored 4,400
        Assert.Equal(4800, prices.GetRawPriceIn("VIS-CAM-S", "USD")); // the ERP publishes no USD
    }

    [Fact]
    public void An_artifact_of_another_contract_is_refused_at_start_and_on_reload()
    {
        // A contract-2 artifact at start is refused, so the authored 4,400 stands.
        var atStart = new Content(Content.Copy(("generated/pricing.yaml", "contract: 1", "contract: 2")));
        Assert.Equal(4400, atStart.Source.VisionPrices.GetRawPriceIn("VIS-CAM-S", "EUR"));

        var root = Content.Copy();
        var published = Path.Combine(root, "generated", "pricing.yaml");
        var prices = new Content(root).Source.VisionPrices;
        Content.Edit(published, "EUR: { amount: \"4600\" }", "EUR: { amount: \"4700\" }");
        // Reload picks up the edited published figure.
        prices.Reload();
        Assert.Equal(4700, prices.GetRawPriceIn("VIS-CAM-S", "EUR"));
        Content.Edit(published, "contract: 1", "contract: 2");
        Content.Edit(published, "EUR: { amount: \"4700\" }", "EUR: { amount: \"4800\" }");
        prices.Reload();
        // The contract-2 file is refused on reload, and the last accepted 4,700 stays, not the
        // authored 4,400 nor the new 4,800.
        Assert.Equal(4700, prices.GetRawPriceIn("VIS-CAM-S", "EUR"));
    }

    [Fact]
    public void An_instalment_rounds_to_whole_units_and_an_unquoted_currency_throws()
    {
        var prices = Shipped.Source.VisionPrices;

        // 3,999 / 4 = 999.75 rounds to 1,000.
        Assert.Equal(1000, prices.GetInstalmentRawPriceIn("VIS-LIC-PERP", 4, "EUR")); // 3,999 / 4
        // A currency the SKU is not quoted in throws rather than returning zero.
        Assert.Throws<InvalidOperationException>(() => prices.GetRawPriceIn("VIS-DEVICE", "CHF"));
    }

    [Fact]
    public void A_site_that_is_not_met_lists_the_installation_unpriced()
    {
        var met = Shipped.Vision();
        var unsure = Shipped.Vision("site=unsure");
        // Single also requires exactly one installation line.
        var installation = unsure.Lines.Single(l => l.Key == VisionQuote.InstallationKey);

        Assert.False(installation.Priced);
        Assert.Equal(0, installation.Amount);
        // The unsure site drops the 2,300 installation from the total and keeps the line at zero.
        Assert.Equal(met.Total - 2300, unsure.Total);
    }

    /// <summary>
    /// Each row gives text in welding-camera.en.yaml, its replacement, and a fragment the resulting
    /// error must contain.
    /// </summary>
    [Theory]
    [InlineData("- dimension: ai", "- dimension: brain", "no step declares the 'ai' dimension")]
    [InlineData("default_value: wide", "default_value: ultra", "defaults to 'ultra'")]
    [InlineData("            - { value: narrow, name: Narrow, cart_label: Narrow optic }\n", "", "group 'view' offers no choice")]
    [InlineData("name: 15 inch, sku: VIS-MON-15,", "name: 15 inch,", "exactly one unpriced option")]
    [InlineData("    sku: VIS-DEVICE\n", "", "offer.device must name the sku")]
    [InlineData("      - key: none\n", "      - key: trial\n        sku: VIS-LIC-CLOUD\n      - key: none\n", "not 4")]
    [InlineData("        one_time: true\n", "", "exactly one option is `one_time`")]
    [InlineData("      - key: none\n", "      - key: off\n", "keyed 'none'")]
    [InlineData("  cta_label: Ask for an offer\n", "", "'offer.cta_label' not found")]
    public void Each_broken_offer_rule_fails_by_its_key(string text, string replacement, string message)
    {
        var broken = new Content(Content.Copy(("welding-camera.en.yaml", text, replacement)));

        // The rules are checked when the offer is read for a language; ThrowsAny also accepts
        // subclasses of InvalidOperationException.
        var error = Assert.ThrowsAny<InvalidOperationException>(() => broken.Source.VisionOffer("en"));
        Assert.Contains(message, error.Message);
    }
}
