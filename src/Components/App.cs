/*
 * Renders the whole HTML document as the root component: a doctype, a head with fixed meta tags
 * and title, and a body holding a router that looks up routed components in this assembly and
 * renders the one matching the request.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace PribeVio.Configurator.Components;

/// <summary>The document shell: head, and a router that renders the routed page in the body.</summary>
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>");
        builder.OpenElement(1, "html");
        builder.OpenElement(2, "head");
        builder.AddMarkupContent(3, "<meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"><title>Welding station configurator</title>");
        builder.CloseElement();
        builder.OpenElement(4, "body");
        builder.OpenComponent<Router>(5);
        builder.AddComponentParameter(6, "AppAssembly", typeof(App).Assembly);
        // On a match the route data, which carries the page type and its route values, goes to a
        // RouteView, and the RouteView renders that page.
        builder.AddComponentParameter(7, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(route => view =>
        {
            view.OpenComponent<RouteView>(0);
            view.AddComponentParameter(1, "RouteData", route);
            view.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
