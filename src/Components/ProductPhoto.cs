namespace PribeVio.Configurator.Components;

/// <summary>
/// One product photo: a static image path plus its alt text plus its declared size tier.
/// </summary>
/// <param name="ImagePath">Site-relative path of the static asset.</param>
/// <param name="Alt">Alt text for the rendered <c>&lt;img&gt;</c> element.</param>
/// <param name="SizeClass">The size tier that selects the class on the rendered element.</param>
public sealed record ProductPhoto(string ImagePath, string Alt, string SizeClass);
