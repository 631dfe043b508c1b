/*
 * Tests of StationSelection.Parse on the shipped structure through Content.Select: fallbacks for
 * unknown values, a full round trip through ToQuery, the track-length limit, the forced pulse, and
 * the legacy boost flag. One shared Content serves all tests, since none edits files.
 */
namespace PribeVio.Configurator.Tests;

/// <summary>How the query string becomes a station selection, on the shipped structure.</summary>
public class SelectionTests
{
    private static readonly Content Shipped = new();

    [Fact]
    public void Unknown_values_in_the_query_fall_back()
    {
        var defaults = Shipped.Select();
        // Every value here is unknown or out of range.
        var odd = Shipped.Select("step=9&cam=fisheye&cobot=x&frame=450&series=Ultra&mon=monitor_99&lic=gold");

        // An out-of-range step falls back to Camera.
        Assert.Equal(ConfiguratorStep.Camera, odd.Step);
        Assert.Equal(ConfiguratorStep.Cobot, Shipped.Select("step=2").Step);
        Assert.Equal(defaults.Camera, odd.Camera);
        Assert.Equal(defaults.Cobot, odd.Cobot);
        // Unoffered values fall back: frame 450 to 400, series to Pro, licence to cloud.
        Assert.Equal(400, odd.MigFrame);
        Assert.Equal("Pro", odd.MigSeries);
        Assert.Equal("cloud", odd.License);
        Assert.Equal(defaults.Monitor, odd.Monitor);
    }

    [Fact]
    public void A_selection_reads_back_from_its_own_query()
    {
        // Edit token and routing id must have these exact lengths to enter update mode.
        var token = new string('a', StationSelection.EditTokenLength);
        var routing = new string('b', StationSelection.EditRoutingIdLength);
        var revision = Shipped.Select("step=review&cam=narrow_long&cobot=own&cobot_model=X 1&machine=tig&tig=300&currency=PLN"
            + $"&site=unsure&mon=none&lic=perpetual&torch=off&axis=track&seg3=1&rot=r1000&edit={token}&r={routing}&carried=3&company=ACME");

        Assert.True(revision.IsUpdateMode);
        // Writing the selection to a query and parsing it again gives an equal selection.
        Assert.Equal(revision, Shipped.Select(revision.ToQuery()));
        // A routing id of the wrong length leaves update mode off, and ToQuery then drops the edit
        // token and the company.
        var half = Shipped.Select($"edit={token}&r=short&company=ACME");
        Assert.False(half.IsUpdateMode);
        Assert.DoesNotContain("edit=", half.ToQuery());
        Assert.DoesNotContain("company=", half.ToQuery());
    }

    [Fact]
    public void Section_counts_past_the_maximum_fall_back_to_the_defaults_and_keep_the_request()
    {
        // With 3 m per seg3 and 4 m per seg4, this requests 2×3 + 2×4 = 14 m, over the 12 m
        // maximum, so the defaults return and 14 is recorded.
        var over = Shipped.Select("axis=track&seg3=2&seg4=2");

        Assert.Equal(Shipped.Source.Structure.ExternalAxis.Track.Defaults, over.Track);
        Assert.Equal(14, over.TrackResetFromM);
        // The reset is recorded only for a track, not for a rotary axis.
        Assert.Null(Shipped.Select("axis=rotary&seg3=2&seg4=2").TrackResetFromM);
        // One seg3 and two seg4 make 11 m, within the limit, so the counts are kept.
        Assert.Equal(1, Shipped.Select("axis=track&seg3=1&seg4=2").Track.Of("seg3"));
    }

    [Fact]
    public void A_frame_without_the_standard_torch_turns_pulse_on()
    {
        // Frame 500 forces pulse on despite pulse=0 and records the frame; with TIG pulse is on
        // too, but no MIG frame is recorded; at 400 pulse stays off.
        var mig = Shipped.Select("frame=500&pulse=0");
        var tig = Shipped.Select("machine=tig&frame=500&pulse=0");

        Assert.True(mig.Pulse);
        Assert.Equal(500, mig.MigPulseForcedAtFrame);
        Assert.True(tig.Pulse);
        Assert.Null(tig.MigPulseForcedAtFrame);
        Assert.False(Shipped.Select("frame=400&pulse=0").Pulse);
    }

    /// <summary>
    /// The legacy boost flag chooses between cloud and perpetual, but an explicit lic wins.
    /// </summary>
    [Theory]
    [InlineData("boost=on", "cloud")]
    [InlineData("boost=off", "perpetual")]
    [InlineData("boost=on&lic=none", "none")]
    public void The_old_boost_flag_picks_the_licence_only_when_lic_is_absent(string query, string license) =>
        Assert.Equal(license, Shipped.Select(query).License);
}
