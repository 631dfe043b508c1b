/*
 * Tests the quotes StationBuilder prices from the shipped content, through one shared Content
 * whose Quote takes a query string. Each test reads lines by step key or option key and checks
 * price states, amounts, totals and the recurring offer. The expected figures are those of the
 * shipped pricing and copy.
 */
namespace PribeVio.Configurator.Tests;

/// <summary>How StationBuilder prices a station from the shipped content.</summary>
public class BuilderTests
{
    /// <summary>
    /// Every test shares this instance, so a test needing edited content builds a new Content
    /// instead.
    /// </summary>
    private static readonly Content Shipped = new();

    /// <summary>
    /// The null-forgiving read means a missing line fails the test only when a member of it is
    /// touched.
    /// </summary>
    private static StationLine Line(string query, string stepKey) => Shipped.Quote(query).Line(stepKey)!;

    [Fact]
    public void Each_price_state_and_only_an_unpriced_line_makes_the_total_a_floor()
    {
        var priced = Shipped.Quote();
        Assert.Equal(LinePrice.Priced, priced.Line("cobot")!.PriceState);
        Assert.Equal(21500m, priced.Line("cobot")!.Amount);
        Assert.Equal(42680m, priced.Total);
        // With every line priced the total is exact, so HasUnpriced stays false.
        Assert.False(priced.HasUnpriced);

        var onRequest = Shipped.Quote("cobot=wa16");
        Assert.Equal(LinePrice.AwaitingPrice, onRequest.Line("cobot")!.PriceState);
        Assert.Null(onRequest.Line("cobot")!.Amount);
        // A product awaiting a price carries no amount and turns the total into a floor.
        Assert.True(onRequest.HasUnpriced);

        var bent = Line("torch_var=bent", "torch");
        Assert.Equal(LinePrice.NotPricedInThisCurrency, bent.PriceState);
        Assert.Equal(["PLN"], bent.PricedInCurrencies);

        var own = Shipped.Quote("cobot=own");
        Assert.Equal(LinePrice.NotSupplied, own.Line("cobot")!.PriceState);
        Assert.Equal(0m, own.Line("cobot")!.Amount);
        // A buyer-supplied cobot counts as zero and, unlike an awaiting line, leaves the total
        // exact.
        Assert.False(own.HasUnpriced);

        var notMet = Shipped.Quote("site=not_met");
        Assert.Equal(LinePrice.QuotedPerProject, notMet.Line("installation")!.PriceState);
        Assert.Null(notMet.Line("installation")!.Amount);
        Assert.False(notMet.HasUnpriced);
        // The total falls from 42,680 to 40,380, a difference of 2,300, yet it stays exact: a
        // per-project line carries no amount and does not count as unpriced.
        Assert.Equal(40380m, notMet.Total);
    }

    [Fact]
    public void The_camera_line_takes_the_vision_equipment_and_a_one_time_licence_follows_it()
    {
        var quote = Shipped.Quote("lic=perpetual&mon=none");

        Assert.Equal("camera", quote.Lines[0].StepKey);
        Assert.Equal(7150m, quote.Lines[0].Amount); // camera 4,600 + learning module 2,550: no monitor, so no device
        Assert.Equal(["camera", "ai"], quote.Lines[0].Components.Select(c => c.Key));
        Assert.Equal("license", quote.Lines[1].OptionKey);
        Assert.Equal(3999m, quote.Lines[1].Amount);
        // The default query adds no separate licence line.
        Assert.DoesNotContain(Shipped.Quote().Lines, l => l.OptionKey == "license");
    }

    [Fact]
    public void The_recurring_addon_is_charged_under_boost_and_offered_only_when_fully_stated()
    {
        var boost = Shipped.Quote();
        Assert.Equal(105m, boost.Recurring!.Amount);
        // Billing 315 against 105 a period puts three periods on one invoice.
        Assert.Equal(315m, boost.Recurring.BilledAmount);
        Assert.Equal(12, boost.Recurring.PrepaidMonths);
        var perpetual = Shipped.Quote("lic=perpetual");
        Assert.Null(perpetual.Recurring);
        Assert.NotNull(perpetual.RecurringOffered);

        // Each edit breaks one thing the offer needs: the period, the billing key or the billed
        // copy line. Each edit alone must withdraw the offer.
        foreach (var edit in new[]
                 {
                     ("generated/pricing.yaml", "per: month", "per: week"),
                     ("generated/pricing.yaml", "key: billing", "key: invoice"),
                     ("configurator.en.yaml", "  billed: \"Billed {0} every {1} months\"\n", ""),
                 })
            Assert.Null(new Content(Content.Copy(edit)).Quote().RecurringOffered);
    }

    [Fact]
    public void The_torch_rides_only_on_a_MIG_set_and_is_pinned_in_update_mode()
    {
        var tig = Shipped.Quote("machine=tig");
        Assert.Null(tig.Line("torch"));
        Assert.Equal(TorchBullet.Tig, tig.TorchBullet);

        var removed = Line("torch=off", "torch");
        Assert.Equal(LinePrice.NotSupplied, removed.PriceState);
        Assert.Equal(0m, removed.Amount);
        Assert.Null(removed.TorchDetail);

        // With edit and r values of 43 and 22 characters, the torch line appears only with
        // torch=on and only for the bent variant.
        var edit = $"edit={new string('a', 43)}&r={new string('b', 22)}";
        Assert.Null(Shipped.Quote(edit).Line("torch"));
        Assert.Null(Shipped.Quote(edit + "&torch=on&torch_var=curved").Line("torch"));
        Assert.Equal("bent", Line(edit + "&torch=on&torch_var=bent", "torch").TorchDetail!.VariantKey);
    }

    [Fact]
    public void The_track_takes_its_price_state_from_its_parts()
    {
        var whole = Line("axis=track", "axis");
        Assert.Equal(LinePrice.Priced, whole.PriceState);
        Assert.Equal(7000m, whole.Amount); // carriage 3,200 + 2 x 1,900

        var partly = Line("axis=track&seg3=1", "axis");
        Assert.Equal(LinePrice.AwaitingPrice, partly.PriceState);
        // With seg3 the amount stays 7,000 while the line turns to awaiting a price, following a
        // part that has none.
        Assert.Equal(7000m, partly.Amount);

        var usd = Line("axis=track&currency=USD", "axis");
        Assert.Equal(LinePrice.NotPricedInThisCurrency, usd.PriceState);
        // In USD the track shows no figure and lists the currencies its parts are priced in.
        Assert.Equal(["EUR", "PLN"], usd.PricedInCurrencies);
    }

    /// <summary>
    /// One custom axis adds 2,800 and two add 4,900. The new-cobot flag without an own cobot, or an
    /// own cobot alone, adds no integration line.
    /// </summary>
    [Theory]
    [InlineData("cobot_new=1", null)]
    [InlineData("cobot=own", null)]
    [InlineData("cobot=own&cobot_new=1", 2800)]
    [InlineData("cobot=own&cobot_new=1&machine=own&machine_new=1", 4900)]
    public void The_integration_line_follows_the_number_of_custom_axes(string query, int? amount) =>
        Assert.Equal(amount, (int?)Shipped.Quote(query).Lines.FirstOrDefault(l => l.OptionKey == "integration")?.Amount);

    [Fact]
    public void The_machine_row_discloses_where_the_machine_outruns_the_camera()
    {
        // Reads the disclosure on the machine row's current_range spec; Single fails the test
        // unless exactly one such spec exists.
        string? Disclosure(string query) => Line(query, "machine").Specs.Single(s => s.Key == "current_range").Disclosure;

        // The default machine needs no disclosure, frame=500 draws the upper-limit text, and
        // machine=tig draws the lower-limit text.
        Assert.Null(Disclosure(""));
        Assert.StartsWith("The seam camera is tested up to 400\u00A0A;", Disclosure("frame=500"));
        Assert.StartsWith("The seam camera is tested from 30\u00A0A;", Disclosure("machine=tig"));
    }
}
