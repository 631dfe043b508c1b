using PribeVio.Configurator.Catalog;
using ModelingEvolution.PropertyKinds;

namespace PribeVio.Configurator;

/// <summary>
/// A finished configuration — just the two picks. Everything the shopping cart needs (the item's
/// name, its article number, its price) is derived from them (<see cref="ConfiguratorService"/>),
/// so the order names a configuration and the cart renders it.
/// </summary>
/// <param name="CameraKey">The chosen feature on the camera spine — its short key. Determines the camera and the lens.</param>
/// <param name="MachineKey">The chosen feature on the machine spine — its short key. Determines the machine, its camera mount, and its housing.</param>
public sealed record ConfigurationOrder(string CameraKey, string MachineKey);

/// <summary>
/// What you must know before committing to a <see cref="ConfigurationOrder"/> — knowledge that
/// the feature matrix does not show on its own.
///
/// A camera feature's range and a machine feature's range are compared for every
/// <see cref="FeatureComparison"/> pair: when the machine's interval reaches past the camera's,
/// a <see cref="SpecDisclosure"/> names the camera bound the machine goes beyond.
///
/// The disclosure's <see cref="SpecDisclosure.Text"/> comes from a composite-format template
/// (<c>{0}</c> placeholder) taken from <see cref="ConfiguratorContent.Labels"/>; an empty
/// template discloses nothing.
/// </summary>
public static class VisionWindow
{
    // For each compared pair: if the machine's interval is not contained in the camera's,
    // the camera's top or floor is disclosed against the machine feature.
    public static SpecDisclosure? Disclosure(
        CatalogProduct camera, CatalogProduct machine, ConfiguratorContent content,
        IReadOnlyList<FeatureComparison> comparisons)
    {
        // A missing product means no disclosure at all, before any pair is examined.
        if (camera is null || machine is null) return null;

        foreach (var pair in comparisons)
        {
            var cameraFeature = camera.Features.FirstOrDefault(f => f.Key == pair.Camera);
            var machineFeature = machine.Features.FirstOrDefault(f => f.Key == pair.Machine);
            // A pair whose key is absent from either product is skipped rather than ending the
            // search, so later pairs still get compared.
            if (cameraFeature is null || machineFeature is null)
            {
                continue;
            }

            if (cameraFeature.Facet() is { Shape: FacetShape.Interval, Interval: { } cameraRange } &&
                machineFeature.Facet() is { Shape: FacetShape.Interval, Interval: { } machineRange })
            {
                // Both ranges are closed at the top so an open-ended upper bound still takes part
                // in the containment test as a finite maximum.
                var cam = cameraRange with { UpperOpenEnded = false };
                var mach = machineRange with { UpperOpenEnded = false };

                var camConstraint = PropertyFacet.OfInterval(PropertyValueKind.Numerical, cam);
                var machineFacet = PropertyFacet.OfInterval(PropertyValueKind.Numerical, mach);
                // Only a match that succeeds and reports "not contained" discloses; a failed match
                // is treated like containment and moves on to the next pair.
                if (machineFacet.TryMatch(SearchOperator.Contains, camConstraint, out var contained) && !contained)
                {
                    // The top is checked before the floor, so a machine range wider on both ends
                    // reports only the camera's tested top.
                    if (mach.Max > cam.Max)
                    {
                        // The first pair that overflows returns immediately; later pairs are never
                        // reported.
                        return Disclose(content.Labels.VisionTestedTo, machineFeature, cam.Max, cameraFeature.Unit);
                    }

                    if (mach.Min < cam.Min)
                    {
                        return Disclose(content.Labels.VisionFloor, machineFeature, cam.Min, cameraFeature.Unit);
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A bound formatted with its unit: whole numbers print without decimals, others without
    /// trailing zeros, and the unit follows after a non-breaking space.
    /// </summary>
    private static string BoundText(decimal bound, string unit)
    {
        // Whole values print without a fraction, e.g. 40.00 gives "40"; others drop trailing
        // zeros, e.g. 2.50 gives "2.5".
        var number = bound == decimal.Truncate(bound)
            ? decimal.Truncate(bound).ToString(System.Globalization.CultureInfo.InvariantCulture)
            : bound.ToString("0.############", System.Globalization.CultureInfo.InvariantCulture);
        // A blank unit leaves the bare number, so no dangling space is appended.
        return string.IsNullOrWhiteSpace(unit) ? number : number + "\u00A0" + unit;
    }

    // An empty template means nothing is disclosed.
    internal static SpecDisclosure? Disclose(string template, CatalogFeature feature, decimal bound, string? unit)
        => template.Length == 0
            ? null
            : new SpecDisclosure(
                feature.Key,
                feature.Name,
                string.Format(System.Globalization.CultureInfo.InvariantCulture, template, BoundText(bound, unit)));
}
