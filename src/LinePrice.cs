namespace PribeVio.Configurator;

/// <summary>
/// How a line stands on price. <see cref="Priced"/> is the default: only a priced line carries a
/// figure.
/// </summary>
public enum LinePrice
{
    Priced,
    AwaitingPrice,
    NotPricedInThisCurrency,
    NotSupplied,
    NoCharge,
    QuotedPerProject,
}
