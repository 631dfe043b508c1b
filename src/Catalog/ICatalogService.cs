namespace PribeVio.Configurator.Catalog;

/// <summary>The ERP's published catalogue and pricing, per language.</summary>
public interface ICatalogService
{
    PublishedCatalog Get(string language);
    void ClearCache();
}
