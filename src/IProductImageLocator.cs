namespace PribeVio.Configurator;

/// <summary>Finds a product's picture: its site-relative path, or null when it has none.</summary>
public interface IProductImageLocator
{
    string? Find(string? productId);
}
