using Microsoft.AspNetCore.Hosting;

namespace PribeVio.Configurator;

/// <summary>
/// A product's picture is <c>wwwroot/images/products/{productId}</c> as .png, .jpg or .webp;
/// a product with no such file has none.
/// </summary>
public sealed class ProductImageLocator : IProductImageLocator
{
    private static readonly string[] Extensions = [".png", ".jpg", ".webp"];

    private readonly IWebHostEnvironment _environment;

    public ProductImageLocator(IWebHostEnvironment environment) => _environment = environment;

    public string? Find(string? productId)
    {
        if (string.IsNullOrEmpty(productId)) return null;
        return Extensions.Select(e => $"/images/products/{productId}{e}")
            .FirstOrDefault(path => _environment.WebRootFileProvider.GetFileInfo(path).Exists);
    }
}
