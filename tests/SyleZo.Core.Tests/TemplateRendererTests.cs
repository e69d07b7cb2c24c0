/*
 * Tests TemplateRenderer's placeholder substitution. This covers dotted paths through dictionaries
 * and object properties, format strings after a colon, and the three ways of rendering null or
 * unresolved values.
 */
using System.Globalization;
using SyleZo.Core.Email;

namespace SyleZo.Core.Tests;

public class TemplateRendererTests
{
    private sealed record Customer(string Name, Address Home);

    private sealed record Address(string City);

    [Fact]
    public void Render_ReplacesNestedPathsAndFormats()
    {
        // Invariant culture fixes N2 output to a comma group separator and a dot decimal. It stays
        // set on this thread after the test.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var variables = new Dictionary<string, object?>
        {
            ["customer"] = new Customer("Ann", new Address("Oslo")),
            ["order"] = new Dictionary<string, object?> { ["total"] = 1234.5m, ["date"] = new DateTime(2024, 3, 9) }
        };

        // For example, total 1234.5 with N2 renders as "1,234.50".
        var text = TemplateRenderer.Render("{customer.Name} in {customer.Home.City}: {order.total:N2} on {order.date:yyyy-MM-dd}", variables);

        Assert.Equal("Ann in Oslo: 1,234.50 on 2024-03-09", text);
        // Without a dictionary, names resolve against the root object's properties. The List case
        // shows this works for framework types too.
        Assert.Equal("Ann lives in Oslo", TemplateRenderer.Render("{Name} lives in {Home.City}", new Customer("Ann", new Address("Oslo"))));
        Assert.Equal("2 items", TemplateRenderer.Render("{Count} items", new List<string> { "a", "b" }));
    }

    [Fact]
    public void Render_HandlesNullValuesPerOption()
    {
        var variables = new Dictionary<string, object?> { ["a"] = null, ["b"] = "x" };
        const string template = "[{a}|{missing.path}|{b}]";

        // With default options, both null values and unresolved paths render as empty text.
        Assert.Equal("[||x]", TemplateRenderer.Render(template, variables));
        // Preserve leaves the original placeholder in place.
        Assert.Equal("[{a}|{missing.path}|x]", TemplateRenderer.Render(template, variables, new TemplateRenderOptions { NullValueHandling = NullValueHandling.Preserve }));
        Assert.Equal("[-|-|x]", TemplateRenderer.Render(template, variables, new TemplateRenderOptions { NullValueHandling = NullValueHandling.Default, NullValueText = "-" }));
        // A null intermediate property with the cache turned off is preserved the same way. The
        // cast to object? selects the object overload.
        Assert.Equal("[{Home.City}]", TemplateRenderer.Render("[{Home.City}]", (object?)new Customer("Ann", null!), new TemplateRenderOptions { NullValueHandling = NullValueHandling.Preserve, EnablePropertyCache = false }));
    }
}
