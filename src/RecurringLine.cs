namespace PribeVio.Configurator;

/// <summary>
/// One plan's cost, kept apart as the <b>rate</b> (the price of one period) and the <b>invoice</b>
/// (what one recurring payment charges: <see cref="RecurringLine.PeriodsPerInvoice"/> periods at once).
/// </summary>
public readonly record struct RecurringLine(Money Rate, int PeriodsPerInvoice)
{
    /// <summary>The rate times the periods one invoice charges.</summary>
    public Money Invoice => Rate * PeriodsPerInvoice;
}
