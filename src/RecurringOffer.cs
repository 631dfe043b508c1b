/*
 * Immutable recurring price terms with an optional prepayment.
 */
namespace PribeVio.Configurator;

public sealed record RecurringOffer(
    string ProductId,
    decimal Amount,
    string Currency,
    string Per,
    int MinimumTermMonths,
    decimal BilledAmount,
    int BilledMonths,
    decimal? PrepaidAmount,
    int? PrepaidMonths)
{
    /// <summary>
    /// A null or zero value in either prepaid field gives false.
    /// </summary>
    public bool HasPrepaid => PrepaidAmount is > 0 && PrepaidMonths is > 0;
}
