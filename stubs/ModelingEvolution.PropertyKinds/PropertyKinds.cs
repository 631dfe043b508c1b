// STAND-IN for the ModelingEvolution.PropertyKinds package, which no package registry reachable
// here serves. Written from the configurator's own calls only (CatalogFeature.Facet,
// PropertyKindYamlConverter, CatalogService, VisionWindow): a value kind read from its token, and
// a numerical canonical read as an interval that can be tested for containment. Nothing else of
// the package is here.
using System.Globalization;

namespace ModelingEvolution.PropertyKinds;

public enum PropertyValueKind { Unknown, Numerical, Text }

public enum FacetShape { None, Interval }

public enum SearchOperator { Contains }

/// <summary>A value kind as the artifact names it; a token this build does not know keeps its text.</summary>
public sealed record PropertyKindRef
{
    public static readonly PropertyKindRef Unknown = new("", PropertyValueKind.Unknown);

    private PropertyKindRef(string token, PropertyValueKind kind)
    {
        Token = token;
        Kind = kind;
    }

    public string Token { get; }

    internal PropertyValueKind Kind { get; }

    public bool IsKnown => Kind != PropertyValueKind.Unknown;

    public static PropertyKindRef Read(string? token) => token switch
    {
        "numerical" => new(token, PropertyValueKind.Numerical),
        "text" => new(token, PropertyValueKind.Text),
        _ => new(token ?? "", PropertyValueKind.Unknown),
    };
}

/// <summary>A closed range of figures; <see cref="UpperOpenEnded"/> means "and above" past <see cref="Max"/>.</summary>
public sealed record PropertyInterval(decimal Min, decimal Max, bool UpperOpenEnded = false);

public sealed record PropertyFacet(PropertyValueKind Kind, FacetShape Shape, PropertyInterval? Interval)
{
    internal static readonly PropertyFacet None = new(PropertyValueKind.Unknown, FacetShape.None, null);

    public static PropertyFacet OfInterval(PropertyValueKind kind, PropertyInterval interval) =>
        new(kind, FacetShape.Interval, interval);

    /// <summary>
    /// Contains: whether this facet's interval lies inside <paramref name="constraint"/>'s. False,
    /// and no answer, when either side has no interval.
    /// </summary>
    public bool TryMatch(SearchOperator op, PropertyFacet constraint, out bool matches)
    {
        matches = false;
        if (op != SearchOperator.Contains || Interval is not { } value || constraint.Interval is not { } bound)
            return false;
        matches = value.Min >= bound.Min
                  && (bound.UpperOpenEnded || (!value.UpperOpenEnded && value.Max <= bound.Max));
        return true;
    }
}

public sealed class PropertyKindCatalog
{
    public static PropertyKindCatalog Default { get; } = new();

    /// <summary>
    /// A numerical canonical is <c>40</c>, <c>30..400</c> or either with a trailing <c>+</c> (open
    /// upward); anything else has no shape.
    /// </summary>
    public PropertyFacet Facet(PropertyKindRef kind, string canonical, string? unit, IReadOnlyList<string>? domain)
    {
        if (kind.Kind != PropertyValueKind.Numerical) return PropertyFacet.None;
        var text = canonical.Trim();
        var open = text.EndsWith('+');
        var bounds = text.TrimEnd('+').Split("..");
        if (bounds.Length > 2 || !TryFigure(bounds[0], out var min)) return PropertyFacet.None;
        var max = min;
        if (bounds.Length == 2 && !TryFigure(bounds[1], out max)) return PropertyFacet.None;
        return min > max
            ? PropertyFacet.None
            : PropertyFacet.OfInterval(PropertyValueKind.Numerical, new PropertyInterval(min, max, open));
    }

    private static bool TryFigure(string text, out decimal figure) =>
        decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out figure);
}
