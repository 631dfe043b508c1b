using PribeVio.Configurator.Catalog;

namespace PribeVio.Configurator;

/// <summary>The configurator's content: its structure, copy, catalogue, vision offer and prices.</summary>
public interface IConfiguratorSource
{
    string ContentRoot { get; }
    ConfiguratorStructure Structure { get; }
    ConfiguratorContent Content(string language);
    PublishedCatalog Catalog(string language);
    OfferContent VisionOffer(string language);
    IVisionPriceList VisionPrices { get; }
    void ClearCache();
}
