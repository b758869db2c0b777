using Xunit;

namespace Shopping.Tests;

/// <summary>Run alone on a freshly started site (run.sh test does so): the first listing fills the product cache.</summary>
public class FreshStartTests
{
    [Fact]
    public async Task FirstListingAppliesTheSelectedFiltersInTheDatabase()
    {
        var products = await Site.Visitor().Json("Home/GetProducts?SelectedItems=" + Uri.EscapeDataString("category:1,2,x$format:1$Search:HEART brochure"));
        Assert.Equal(new long[] { 1001 }, products.EnumerateArray().Select(p => p.GetProperty("ProductId").GetInt64()));
    }
}
