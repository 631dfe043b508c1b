using PribeVio.Configurator;
using PribeVio.Configurator.Catalog;
using PribeVio.Configurator.Components;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents();
builder.Services.AddSingleton<ICatalogService, CatalogService>();
// The same docs path the catalogue service reads, resolved against the content root.
builder.Services.AddSingleton<IConfiguratorSource>(services => new ConfiguratorDirectorySource(
    CatalogService.ResolveDocsPath(services.GetRequiredService<IConfiguration>(), services.GetRequiredService<IWebHostEnvironment>()),
    services.GetRequiredService<ILoggerFactory>(),
    services.GetRequiredService<ICatalogService>(),
    null));
builder.Services.AddSingleton<StationBuilder>();
builder.Services.AddSingleton<IProductImageLocator, ProductImageLocator>();

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();

// The ERP's signal: it has published new artifacts, so every cached read starts again.
app.MapPost("/configurator/refresh", (IConfiguratorSource source, ICatalogService catalogs) =>
{
    source.ClearCache();
    catalogs.ClearCache();
    source.VisionPrices.Reload();
    return Results.NoContent();
});

app.MapRazorComponents<App>();

// The price list is built before the site listens, so a deployment with no price source refuses to
// start with the price list's own message instead of answering every page with an error.
_ = app.Services.GetRequiredService<IConfiguratorSource>().VisionPrices;

app.Run();
