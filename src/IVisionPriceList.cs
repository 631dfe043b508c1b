namespace PribeVio.Configurator;

/// <summary>The vision station's price list: whole-number figures per sku and currency.</summary>
public interface IVisionPriceList
{
    void Reload();
    bool Knows(string sku);
    string? GetProductId(string sku);
    int GetRawPriceIn(string product, string? currency);
    int GetInvoiceRawPriceIn(string rateSku, int periodsPerInvoice, string? currency);
    int GetInstalmentRawPriceIn(string totalSku, int instalments, string? currency);
}
