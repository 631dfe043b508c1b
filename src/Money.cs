using System.Globalization;

namespace PribeVio.Configurator;

/// <summary>
/// An amount of money, held as a decimal.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{_amount}")]
public readonly record struct Money : IParsable<Money>, IComparable<Money>
{
    /// <summary>
    /// The default value of this struct is also zero, the same as Zero.
    /// </summary>
    public static readonly Money Zero = new(0m);

    private readonly decimal _amount;

    public Money(decimal amount)
    {
        _amount = amount;
    }

    public static implicit operator decimal(Money money) => money._amount;

    public static explicit operator Money(decimal value) => new(value);

    /// <summary>
    /// Whole numbers convert implicitly because no precision is lost; decimals must be converted
    /// explicitly.
    /// </summary>
    public static implicit operator Money(int value) => new(value);

    public static Money operator +(Money left, Money right) => new(left._amount + right._amount);

    public static Money operator -(Money left, Money right) => new(left._amount - right._amount);

    /// <summary>One price times as many periods as it is charged for.</summary>
    public static Money operator *(Money amount, int times) => new(amount._amount * times);

    /// <summary>
    /// Per-instalment price. Throws rather than dividing by zero — a plan with no instalments has no
    /// instalment price, and it is undefined, not zero.
    /// </summary>
    public static Money operator /(Money amount, int parts)
    {
        // Checked here so the message explains a plan with no instalments, rather than letting
        // decimal division throw its own error.
        if (parts == 0)
            throw new DivideByZeroException("A price cannot be split into zero parts. A plan with no instalments has no instalment price, and printing one would quote a buyer a figure nobody set.");

        // Decimal division keeps the fractional cents: 100 / 3 is 33.333…, and the rounding
        // happens only when the result is formatted.
        return new(amount._amount / parts);
    }

    public int CompareTo(Money other) => _amount.CompareTo(other._amount);

    public static bool operator <(Money left, Money right) => left._amount < right._amount;
    public static bool operator >(Money left, Money right) => left._amount > right._amount;
    public static bool operator <=(Money left, Money right) => left._amount <= right._amount;
    public static bool operator >=(Money left, Money right) => left._amount >= right._amount;

    public static Money Parse(string s, IFormatProvider? provider = null)
    {
        if (!TryParse(s, provider, out var money))
            throw new FormatException($"'{s}' is not an amount of money.");
        return money;
    }

    public static bool TryParse(string? s, IFormatProvider? provider, out Money result)
    {
        // Without a provider the invariant culture is used, so "1,234.50" parses as 1234.50
        // whatever the server's culture is; NumberStyles.Number takes thousands separators and a
        // sign but no currency symbol.
        if (decimal.TryParse(s, NumberStyles.Number, provider ?? CultureInfo.InvariantCulture, out var amount))
        {
            result = new Money(amount);
            return true;
        }

        result = default;
        return false;
    }

    /// <summary>
    /// Invariant, bare decimal. Not a presentation format — <see cref="Format(string,string)"/> is the
    /// presentation format.
    /// </summary>
    public override string ToString() => _amount.ToString(CultureInfo.InvariantCulture);

    /// <summary>What a buyer-facing surface shows the buyer, rounded to whole units under their language's separators.</summary>
    public static string Format(decimal amount, string currency, string language)
        => Token(amount.ToString("N0", CultureFor(language)), currency);

    /// <summary>
    /// What a buyer-facing surface shows EXACTLY — to the cent, under the buyer's language.
    /// <see cref="Format(decimal,string,string)"/> rounds to whole units.
    /// </summary>
    public static string FormatPrecise(decimal amount, string currency, string language)
        => Token(amount.ToString("N2", CultureFor(language)), currency);

    /// <summary>This amount as <see cref="Format(decimal,string,string)"/> shows it: a known currency's symbol leads, any other currency's code follows with a space.</summary>
    public string Format(string currency, string language) => Format(_amount, currency, language);

    /// <summary>pl and de get their own culture; anything else is en-US.</summary>
    private static CultureInfo CultureFor(string language) => language switch
    {
        "pl" => CultureInfo.GetCultureInfo("pl-PL"),
        "de" => CultureInfo.GetCultureInfo("de-DE"),
        _ => CultureInfo.GetCultureInfo("en-US"),
    };

    /// <summary>
    /// The currency code is matched regardless of case; 1234 in usd under en-US shows as $1,234, in
    /// EUR as 1,234 EUR, and in chf as 1,234 CHF.
    /// </summary>
    private static string Token(string number, string currency) => currency.ToUpperInvariant() switch
    {
        "USD" => "$" + number,
        "EUR" => number + " EUR",
        _ => number + " " + currency.ToUpperInvariant(),
    };
}
