/*
 * Checks what the catalogue endpoints answer: filter lists, the product listing and its filters,
 * product and category pages, sub-product redirects, umbrella and related products, the wish list,
 * recently viewed items, reviews, the sitemap and sharing tags. Each test uses a fresh visitor
 * client except the wish-list test, which signs in a customer, so session state such as recent
 * views belongs to that test alone. Products turns a JSON array into a list so tests can count it,
 * filter it and read ids. Expected ids, names and counts are those of the site's loaded product
 * data.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Shopping.Tests;

public class CatalogueTests
{
    /// <summary>
    /// Throws if the element is not an array, so it is only given endpoints that answer arrays.
    /// </summary>
    private static List<JsonElement> Products(JsonElement list) => list.EnumerateArray().ToList();

    [Fact]
    public async Task ItemsListTheFilters()
    {
        var items = await Site.Visitor().Json("Home/GetItems");
        // Seven categories led by Community Outreach, four formats and four topics must match the
        // loaded filter data.
        Assert.Equal(7, items.GetProperty("Categories").GetArrayLength());
        Assert.Equal("Community Outreach", items.GetProperty("Categories")[0].GetProperty("Name").GetString());
        Assert.Equal(4, items.GetProperty("Formats").GetArrayLength());
        Assert.Equal(4, items.GetProperty("Topics").GetArrayLength());
    }

    [Fact]
    public async Task ListingAppliesTheSelectedFiltersInTheDatabaseEachTime()
    {
        var client = Site.Visitor();
        int all = (await client.Json("Home/GetProducts")).GetArrayLength();
        // Filters are sent as groups split by $, each a name, a colon and a comma list; the
        // non-numeric x in the category list must not break the query, and the upper-case search
        // word still finds product 1001.
        var products = await client.Json("Home/GetProducts?SelectedItems=" + Uri.EscapeDataString("category:1,2,x$format:1$Search:HEART brochure"));
        Assert.Equal(new long[] { 1001 }, products.EnumerateArray().Select(p => p.GetProperty("ProductId").GetInt64()));
        // A filtered request must not narrow later unfiltered listings, so filters apply per
        // request and are not kept.
        Assert.Equal(all, (await client.Json("Home/GetProducts")).GetArrayLength());
    }

    [Fact]
    public async Task ListingHoldsTheConfiguredSubsystemsWithoutSubProducts()
    {
        var ids = Products(await Site.Visitor().Json("Home/GetProducts")).Select(p => p.GetProperty("ProductId").GetInt64()).ToList();
        Assert.Contains(1001, ids);
        Assert.Contains(1010, ids);
        Assert.DoesNotContain(1013, ids);  // subsystem INT is not configured
        Assert.DoesNotContain(1011, ids);  // sub-product of 1010
        // The listing must hold each product once.
        Assert.Equal(ids.Distinct().Count(), ids.Count);
    }

    [Fact]
    public async Task CategoryFilterAndCategoryPage()
    {
        var client = Site.Visitor();
        var inCategory = Products(await client.Json("Home/GetFilterProducts?CatID=3"));
        Assert.NotEmpty(inCategory);
        // Filtering by category id 3 returns only products whose Categories field is exactly "3".
        Assert.All(inCategory, p => Assert.Equal("3", p.GetProperty("Categories").GetString()));
        // The category page's count must equal the listed products whose topic id is 4, so the
        // page counts by topic id although its query parameter is named Id.
        int topic4 = Products(await client.Json("Home/GetProducts")).Count(p => p.GetProperty("TopicCategoryIds").GetString() == "4");
        string page = await client.GetStringAsync("Product/CategoryProduct?Id=4");
        Assert.Contains($"<span id=\"catCount\">{topic4}</span>", page);
    }

    [Fact]
    public async Task ProductPageCarriesTitleMetaAndQuantity()
    {
        string page = await Site.Visitor().GetStringAsync("Product/ViewProduct/1002/Diabetes-Patient-Guide");
        Assert.Contains("<title>Diabetes Patient Guide</title>", page);
        Assert.Contains("<meta name=\"title\" content=\"Diabetes Patient Guide | Shop\" />", page);
        Assert.Contains("<meta name=\"keywords\" content=\"diabetes, guide\" />", page);
        Assert.Contains("<meta name=\"description\" content=\"A guide for patients with diabetes.\" />", page);
        // With nothing in the cart the quantity box shows 1.
        Assert.Contains("id=\"quantity\" type=\"number\" value=\"1\"", page);
    }

    [Fact]
    public async Task SubProductRedirectsToItsUmbrellaProduct()
    {
        // Redirects are not followed so the Location header can be read.
        var response = await Site.Visitor(followRedirects: false).GetAsync("Product/ViewProduct/1011");
        // A sub-product's page redirects to its umbrella product, carrying the sub-product id as
        // categoryId.
        Assert.Equal("/Product/viewproduct/1010?categoryId=1011", response.Headers.Location.OriginalString);
    }

    [Fact]
    public async Task ProductDetailsOfKnownAndUnknownIds()
    {
        var client = Site.Visitor();
        var product = await client.Json("Product/GetProductDetails?ProductId=1008");
        Assert.Equal("Limited Edition Anatomy Chart", product.GetProperty("ProductName").GetString());
        Assert.True(product.GetProperty("Inventoried").GetBoolean());
        // An unknown id answers an empty body rather than JSON.
        Assert.Equal("", await client.GetStringAsync("Product/GetProductDetails?ProductId=99999"));
    }

    [Fact]
    public async Task SitemapListsTheLoadedProducts()
    {
        var client = Site.Visitor();
        var products = Products(await client.Json("Home/GetProducts"));
        string xml = await client.GetStringAsync("sitemap.xml");
        Assert.Contains("<loc>https://www.shop.example/Shopping/Product/viewproduct/1001/Heart-Health-Brochure</loc>", xml);
        // The sitemap has one url entry per listed product plus the two fixed locations.
        Assert.Equal(products.Count + 2, Regex.Matches(xml, "<url>").Count);
    }

    [Fact]
    public async Task ShareCarriesOpenGraphTags()
    {
        // The share page builds its og tags from the given product's name, description and image
        // path.
        string page = await Site.Visitor().GetStringAsync("SocialShare/FaceBookProductshare?ProductId=2830599");
        Assert.Contains("<meta property=\"og:title\" content=\"Flu Season Poster\" />", page);
        Assert.Contains("<meta property=\"og:description\" content=\"A poster for the flu season.\" />", page);
        Assert.Contains("<meta property=\"og:image\" content=\"/Content/images/2830599.jpg\" />", page);
    }

    [Fact]
    public async Task UmbrellaSubAndRelatedProducts()
    {
        var client = Site.Visitor();
        var subs = Products(await client.Json("Product/GetUmbrellProducts?ProductId=1010"));
        // Umbrella 1010 lists sub-products 1011 and 1012 in that order, and a sub-product's
        // details are fetched by its own id.
        Assert.Equal(new long[] { 1011, 1012 }, subs.Select(p => p.GetProperty("ProductId").GetInt64()));
        Assert.Equal("Patient Education Bundle - Spanish", (await client.Json("Product/GetSubProductDetails?ProductId=1012")).GetProperty("ProductName").GetString());
        var related = Products(await client.Json("Product/GetRelatedItems?productid=1001"));
        Assert.Equal(new long[] { 1002, 2830599 }, related.Select(p => p.GetProperty("ProductId").GetInt64()));
    }

    [Fact]
    public async Task WishListIsOneListOfTheCustomersProducts()
    {
        var client = await Site.Customer("erin");
        // CustomerID must match the signed-in customer, as the last checks show.
        var form = new Dictionary<string, string> { ["ProductId"] = "1003", ["CustomerID"] = "000600", ["From"] = "1" };
        Assert.Equal("ADDED_SUCCESSFULLY", (await client.PostJson("Product/SaveWishList", form)).GetString());
        // Saving the same product twice answers ALREADY_EXISTS instead of adding a duplicate.
        Assert.Equal("ALREADY_EXISTS", (await client.PostJson("Product/SaveWishList", form)).GetString());
        form["ProductId"] = "1004";
        await client.PostJson("Product/SaveWishList", form);
        var wish = Products(await client.Json("Product/GetWishListItems?CustomerID=000600")).Select(p => p.GetProperty("ProductId").GetInt64());
        var favourites = Products(await client.Json("Product/GetFavouriteItems?masterid=000600")).Select(p => p.GetProperty("ProductId").GetInt64());
        // The wish list is newest first, and the favourites endpoint answers the same list in the
        // same order.
        Assert.Equal(new long[] { 1004, 1003 }, wish);
        Assert.Equal(wish, favourites);
        // Removing a product that is not on the list answers NOT_FOUND.
        Assert.Equal("NOT_FOUND", (await client.Json("Product/RemoveFavouriteItem?productid=1005")).GetString());

        var visitor = Site.Visitor();
        // Without a signed-in customer, or with a CustomerID other than the signed-in one, the
        // wish-list endpoints answer SESSION_NULL.
        Assert.Equal("SESSION_NULL", (await visitor.PostJson("Product/SaveWishList", form)).GetString());
        Assert.Equal("SESSION_NULL", (await visitor.Json("Product/GetWishListItems?CustomerID=000600")).GetString());
        form["CustomerID"] = "000200";
        Assert.Equal("SESSION_NULL", (await client.PostJson("Product/SaveWishList", form)).GetString());
        Assert.Equal("SESSION_NULL", (await client.Json("Product/GetFavouriteItems?masterid=000200")).GetString());
    }

    [Fact]
    public async Task RecentlyViewedAnswersEarlierViewsNewestFirst()
    {
        var client = Site.Visitor();
        // Each call records the given product as viewed and answers earlier views, so the product
        // just viewed is not among them.
        var first = Products(await client.Json("Product/GetRecentlyViewedItems?productid=1005"));
        await client.Json("Product/GetRecentlyViewedItems?productid=1006");
        var viewed = Products(await client.Json("Product/GetRecentlyViewedItems?productid=1007")).Select(p => p.GetProperty("ProductId").GetInt64()).ToList();
        Assert.DoesNotContain(1005L, first.Select(p => p.GetProperty("ProductId").GetInt64()));
        // After viewing 1005, 1006 and 1007, the last call answers 1006 then 1005, newest first.
        Assert.Equal(new long[] { 1006, 1005 }, viewed.Take(2));
    }

    [Fact]
    public async Task ReviewsAreStoredPagedSortedAndFlagged()
    {
        var client = Site.Visitor();
        // Called with a rating and comments this endpoint answers SESSION_NULL for a visitor,
        // while the same visitor's CreateReview calls below succeed.
        Assert.Equal("SESSION_NULL", (await client.Json("Product/GetProductReviews?productId=1003&starRating=4&comments=Nice")).GetString());
        Assert.True((await client.Json("Product/CreateReview?productId=1003&starRating=2&comments=Too+small")).GetBoolean());
        Assert.True((await client.Json("Product/CreateReview?productId=1003&starRating=5&comments=Lovely")).GetBoolean());
        var listed = await client.Json("Product/GetProductReviews?productId=1003&starRating=0");
        // With starRating 0 the reviews come back newest first, so the later review leads.
        Assert.Equal("Lovely", listed[0].GetProperty("Comments").GetString());
        // LowestRating sorts by rating ascending, and pageSize 1 cuts the page to one review.
        var lowest = await client.Json("Product/GetReviews?productId=1003&pageSize=1&startIndex=0&sort=LowestRating");
        Assert.Equal(1, lowest.GetArrayLength());
        Assert.Equal(2, lowest[0].GetProperty("StarRating").GetInt32());
        // Without a sort, the second page of size 1 is the older of the two reviews.
        var secondPage = await client.Json("Product/GetReviews?productId=1003&pageSize=1&startIndex=1");
        Assert.Equal("Too small", secondPage[0].GetProperty("Comments").GetString());

        int before = (await client.Json("Product/GetReviews?productId=2830599&pageSize=10&startIndex=0"))[0].GetProperty("FlagCount").GetInt32();
        // FlagReview with no parameters adds one to the flag count of the first review listed for
        // 2830599.
        Assert.True((await client.Json("Product/FlagReview")).GetBoolean());
        Assert.Equal(before + 1, (await client.Json("Product/GetReviews?productId=2830599&pageSize=10&startIndex=0"))[0].GetProperty("FlagCount").GetInt32());
    }

    [Fact]
    public async Task FeaturedProductsAndFreshData()
    {
        var client = Site.Visitor();
        var featured = Products(await client.Json("Home/GetFeaturedProduct")).Select(p => p.GetProperty("ProductId").GetInt64());
        Assert.Equal(new long[] { 1001, 1002 }, featured);
        var data = await client.GetAsync("Product/GetData");
        // GetData answers JSON whose product list includes umbrella product 1010.
        Assert.Equal("application/json", data.Content.Headers.ContentType.MediaType);
        Assert.Contains(JsonDocument.Parse(await data.Content.ReadAsStringAsync()).RootElement.EnumerateArray(), p => p.GetProperty("ProductId").GetInt64() == 1010);
    }
}
