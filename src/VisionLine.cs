namespace PribeVio.Configurator;

/// One priced line of a vision-station quote. <see cref="Key"/> names what it is, and
/// is what keeps the installation and licence lines apart from the rest.
public sealed record VisionLine(string Key, string Label, string SubLabel, string Sku, int Amount)
{
    /// Whether <see cref="Amount"/> is a charged price. An installation the site cannot meet is an
    /// unpriced line, carried with an amount of zero.
    public bool Priced { get; init; } = true;

    /// The catalogue product behind <see cref="Sku"/>.
    public string? ProductId { get; init; }
}
