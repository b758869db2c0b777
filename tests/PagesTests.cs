/*
 * Checks that the site's plain pages open for a visitor and that cookies, logout, the sitemap,
 * uploads and customer-only answers behave as the shop expects. Each test uses a fresh visitor
 * client, so cookies set by one request go out with that test's later requests.
 */
using System.Net;
using System.Net.Http.Headers;
using Xunit;

namespace Shopping.Tests;

public class PagesTests
{
    [Fact]
    public async Task HomeAndListingSetTheVisitorCookieOnceAndKeepIt()
    {
        var client = Site.Visitor();
        var first = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.OK, first.StatusCode);
        // The first visit sets the AID cookie; the client sends it back, so the next page must not
        // set it again.
        Assert.Contains(first.Headers.GetValues("Set-Cookie"), c => c.StartsWith("AID="));
        var again = await client.GetAsync("Listing");
        Assert.Equal(HttpStatusCode.OK, again.StatusCode);
        Assert.False(again.Headers.TryGetValues("Set-Cookie", out var cookies) && cookies.Any(c => c.StartsWith("AID=")));
    }

    [Theory]
    [InlineData("Home/AboutUs"), InlineData("Home/VRMSProductQuestionaire"), InlineData("Product/ViewCart"), InlineData("Product/Search")]
    [InlineData("Product/WishList"), InlineData("Product/Favourites"), InlineData("Product/FeaturedProducts"), InlineData("Product/orderConfirmation")]
    [InlineData("Order/OrderHistory"), InlineData("Order/DigitalDownloads"), InlineData("Order/OrderHistorySearch"), InlineData("Order/OrderInvoice")]
    [InlineData("Footer/CustomerService"), InlineData("Footer/ShippingAndDelivery"), InlineData("Footer/ProductsAndPolicy"), InlineData("Footer/FAQ")]
    public async Task PageOpens(string url)
    {
        // Every listed page must open for a visitor who has not signed in.
        var response = await Site.Visitor().GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("<html", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PagesAndCategoryShowTheirParameter()
    {
        var client = Site.Visitor();
        // Pages echoes its path segment in a heading, and the category page shows its Id
        // parameter.
        Assert.Contains("<h1 id=\"page\">anything</h1>", await client.GetStringAsync("Pages/anything"));
        Assert.Contains("<span id=\"catId\">3</span>", await client.GetStringAsync("Product/CategoryProduct?Id=3"));
    }

    [Fact]
    public async Task LogoutAnswersJavaScriptAndExpiresTheCookies()
    {
        var client = Site.Visitor();
        await client.GetAsync("/");
        // Logout answers JavaScript and expires both the AID and the session cookie.
        var response = await client.GetAsync("Home/Logout");
        Assert.Equal("application/javascript", response.Content.Headers.ContentType.MediaType);
        var setCookies = response.Headers.GetValues("Set-Cookie").ToList();
        Assert.Contains(setCookies, c => c.StartsWith("AID=") && c.Contains("expires="));
        Assert.Contains(setCookies, c => c.StartsWith("ASP.NET_SessionId=") && c.Contains("expires="));
    }

    [Fact]
    public async Task SitemapListsTheTwoFixedLocations()
    {
        string xml = await Site.Visitor().GetStringAsync("sitemap.xml");
        Assert.Contains("<urlset", xml);
        Assert.Contains("xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\"", xml);
        Assert.Contains("<loc>https://www.shop.example/Shopping/</loc>", xml);
        Assert.Contains("<loc>https://www.shop.example/Shopping/sitemap.html</loc>", xml);
        Assert.Contains("<changefreq>daily</changefreq>", xml);
        Assert.Contains("<priority>0.8</priority>", xml);
        // Only one lastmod and one priority appear in the sitemap.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(xml, "<lastmod>"));
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(xml, "<priority>"));
    }

    [Fact]
    public async Task UploadSavesTheFileUnderANewName()
    {
        var client = Site.Visitor();
        var form = new MultipartFormDataContent();
        var file = new ByteArrayContent("hello"u8.ToArray());
        file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        // The file must be posted under the MyImages field name.
        form.Add(file, "MyImages", "logo.png");
        string name = (await (await client.PostAsync("Product/UploadFile", form)).Content.ReadAsStringAsync()).Trim('"');
        // The saved name is 36 hex digits and hyphens plus the original extension, and the file
        // reads back under Upload.
        Assert.Matches("^[0-9a-f-]{36}\\.png$", name);
        Assert.Equal("hello", await client.GetStringAsync("Upload/" + name));

        var text = new MultipartFormDataContent { { new ByteArrayContent("hello"u8.ToArray()), "MyImages", "note.txt" } };
        // A .txt file is refused with an empty JSON string.
        Assert.Equal("\"\"", await (await client.PostAsync("Product/UploadFile", text)).Content.ReadAsStringAsync());

        // A form without a MyImages file also answers an empty JSON string.
        var empty = await client.PostAsync("Product/UploadFile", new MultipartFormDataContent { { new StringContent("x"), "other" } });
        Assert.Equal("\"\"", await empty.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EmptyAnswersWithoutACustomer()
    {
        var client = Site.Visitor();
        // Without a customer, Download answers an empty body, the card list an empty array and the
        // address list an empty AddressList.
        Assert.Equal("", await client.GetStringAsync("Order/Download"));
        Assert.Equal("[]", await client.GetStringAsync("Order/GetCreditCards"));
        Assert.Equal(0, (await client.Json("Order/GetAddresses")).GetProperty("AddressList").GetArrayLength());
    }
}
