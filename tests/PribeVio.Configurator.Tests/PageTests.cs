/*
 * End-to-end tests that request configurator pages from the running site and assert on the folded
 * page text. Most share one Site fixture over the shipped content, so every expected figure
 * follows from the shipped prices and changes when they do. Two tests start their own Site over a
 * copy: one deletes the price files and expects startup to fail, the other edits the published
 * pricing and needs the refresh endpoint to see it.
 */
namespace PribeVio.Configurator.Tests;

/// <summary>The configurator's jobs, through the running site on the shipped content.</summary>
public class PageTests(Site site) : IClassFixture<Site>
{
    // The default station in EUR: camera 8,930 (short camera 4,600 + 22" monitor 530 + kiosk 1,250
    // + learning module 2,550), cobot 21,500, MIG 400 D Pro 7,900, torch 850, training 1,200,
    // installation 2,300.
    [Fact]
    public async Task Camera_step_is_priced_from_the_vision_quote()
    {
        // 4,600 + 530 + 1,250 + 2,550 = 8,930.
        Assert.Contains("Standard set 8,930 EUR net", await site.Text("/try"));
        // The 27" monitor adds 150 over the 22" one: 8,930 + 150 = 9,080.
        Assert.Contains("Standard set 9,080 EUR net", await site.Text("/try?mon=monitor_27"));
    }

    [Fact]
    public async Task Own_cobot_new_to_us_adds_the_integration_line()
    {
        Assert.DoesNotContain("Integration of your own equipment", await site.Text("/try?step=cobot&cobot=own"));
        // The integration line appears only when the own cobot is also flagged new.
        Assert.Contains("Integration of your own equipment 2,800 EUR", await site.Text("/try?step=cobot&cobot=own&cobot_new=1"));
    }

    [Fact]
    public async Task Track_over_its_maximum_is_reset_with_a_notice()
    {
        // Five seg4 sections request 20 m, so each counts 4 m. That is over the 12 m maximum, so
        // the track returns to its 8 m default and the page names both lengths.
        var page = await site.Text("/try?step=axis&axis=track&seg4=5");
        Assert.Contains("You asked for 20 m of rail; the longest rail is 12 m, so it was reset to 8 m.", page);
        Assert.Contains("8 m of 12 m", page);
    }

    [Fact]
    public async Task Review_follows_a_frame_change_and_a_torch_removal()
    {
        var frame = await site.Text("/try?step=review&frame=500");
        Assert.Contains("MIG 500 P Pro 11,800 EUR", frame);
        // The default one-time total is 8,930 + 21,500 + 7,900 + 850 + 1,200 + 2,300 = 42,680; the
        // 500 frame replaces 7,900 with 11,800, giving 46,580.
        Assert.Contains("Total One-time 46,580 EUR net", frame);
        var removed = await site.Text("/try?step=review&torch=off");
        Assert.Contains("Torch removed.", removed);
        // Without the torch, 42,680 − 850 = 41,830.
        Assert.Contains("Total One-time 41,830 EUR net Every line is priced.", removed);
    }

    [Fact]
    public async Task Review_quotes_a_site_that_does_not_qualify_per_project()
    {
        var page = await site.Text("/try?step=review&site=not_met");
        Assert.Contains("Installation and commissioning Quoted per project", page);
        // Installation is dropped from the total instead of priced: 42,680 − 2,300 = 40,380.
        Assert.Contains("Total One-time 40,380 EUR net", page);
        Assert.Contains("A site that does not meet them is quoted per project", page);
    }

    [Fact]
    public async Task Another_currency_and_the_polish_page_price_in_their_currency()
    {
        Assert.Contains("Camera Wide optic, short enclosure $9,470", await site.Text("/try?step=review&currency=USD"));
        // The Polish page quotes PLN with space-grouped thousands.
        var polish = await site.Text("/pl/try?step=review");
        Assert.Contains("Camera Wide optic, short enclosure 37 850 PLN", polish);
        Assert.Contains("Total One-time 180 850 PLN net", polish);
    }

    [Fact]
    public void A_site_with_no_price_source_does_not_start()
    {
        var docs = Content.Copy();
        File.Delete(Path.Combine(docs, "pricing.yaml"));
        File.Delete(Path.Combine(docs, "generated", "pricing.yaml"));
        using var copy = new Site { DocsPath = docs };

        // The host is built on the first CreateClient, so the missing price source surfaces as
        // this exception there.
        var refused = Assert.Throws<ConfiguratorContentException>(() => copy.CreateClient());
        Assert.StartsWith("No price source", refused.Reason);
    }

    [Fact]
    public async Task Refresh_signal_picks_up_a_new_published_price()
    {
        var docs = Content.Copy();
        using var copy = new Site { DocsPath = docs };
        Assert.Contains("Weldarm 10 21,500 EUR", await copy.Text("/try?step=review"));
        Content.Edit(Path.Combine(docs, "generated", "pricing.yaml"), "EUR: { amount: \"21500\" }", "EUR: { amount: \"22500\" }");
        // Still the old figure: prices are cached across requests until the refresh signal.
        Assert.Contains("Weldarm 10 21,500 EUR", await copy.Text("/try?step=review"));

        // A POST with no body; the endpoint answers 204 and the next page shows the edited price.
        var refresh = await copy.CreateClient().PostAsync("/configurator/refresh", null);

        Assert.Equal(System.Net.HttpStatusCode.NoContent, refresh.StatusCode);
        Assert.Contains("Weldarm 10 22,500 EUR", await copy.Text("/try?step=review"));
    }
}
