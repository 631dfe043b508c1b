namespace PribeVio.Configurator;

/// <summary>
/// Represents an instalment payment plan, e.g. 4000 kr paid over 4 times = 4 × 1000 kr.
/// </summary>
public readonly record struct InstalmentPlan(Money Total, int Instalments)
{
    /// <summary>
    /// Each individual payment amount: <c>Total / Instalments</c>.
    /// </summary>
    public Money Each => Total / Instalments;

    /// <summary>
    /// True when <c>Total</c> is evenly divisible across the instalments.
    /// </summary>
    public bool IsExact => decimal.Remainder(Total, Instalments) == 0m;
}
