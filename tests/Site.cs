/*
 * Test helpers that drive the running shop over HTTP, where each client keeps its own cookie jar
 * so a sign-in carries over to later calls on that client. Sign-in scrapes the hidden vi and vt
 * fields from the login form and posts them with the credentials. The JSON helpers post forms and
 * parse the reply. Tests in this assembly never run in parallel.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Shopping.Tests;

/// <summary>HTTP access to the running site (./run.sh start) as a new visitor or a signed-in customer.</summary>
public static class Site
{
    public const string Base = "http://127.0.0.1:8080/";

    public static HttpClient Visitor(bool followRedirects = true)
    {
        // Each call builds a fresh CookieContainer, so no two clients share a session. With
        // followRedirects false, the caller sees 3xx responses and their Location headers.
        var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = followRedirects };
        return new HttpClient(handler) { BaseAddress = new Uri(Base), Timeout = TimeSpan.FromMinutes(5) };
    }

    /// <summary>Signs in through Login/Index and the sign-in page; answers the final response.</summary>
    public static async Task<HttpResponseMessage> SignIn(HttpClient client, string user, string password)
    {
        var loginPage = await client.GetAsync("Login/Index");
        string html = await loginPage.Content.ReadAsStringAsync();
        // Yields the empty string when the field is absent, because a failed Match has an empty
        // group. The name is not regex-escaped.
        string Field(string name) => Regex.Match(html, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        // The URL is resolved against the request URI after redirects, so the post goes to
        // whichever host served the login form.
        return await client.PostAsync(new Uri(loginPage.RequestMessage.RequestUri, "/sso/login"), new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["vi"] = Field("vi"), ["vt"] = Field("vt"), ["username"] = user, ["password"] = password
        }));
    }

    /// <summary>The ct that the sign-in page sends back for the customer, following no redirect of the shop's.</summary>
    public static async Task<string> Ct(string user)
    {
        var client = Visitor(followRedirects: false);
        // With redirects off, the first response's Location is the sign-in page, which is fetched
        // here.
        var loginPage = await client.GetStringAsync((await client.GetAsync("Login/Index")).Headers.Location);
        string Field(string name) => Regex.Match(loginPage, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        var back = await client.PostAsync("http://127.0.0.1:5055/sso/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["vi"] = Field("vi"), ["vt"] = Field("vt"), ["username"] = user, ["password"] = user + "-pass"
        }));
        // Takes the hex ct from the redirect back to the shop, or the empty string if none
        // matches.
        return Regex.Match(back.Headers.Location.Query, "ct=([0-9a-f]+)").Groups[1].Value;
    }

    public static async Task<HttpClient> Customer(string user = "ann", string password = null)
    {
        var client = Visitor();
        // The default password is user plus "-pass", so "ann" signs in with "ann-pass". The
        // sign-in response is discarded.
        await SignIn(client, user, password ?? user + "-pass");
        return client;
    }

    public static async Task<JsonElement> Json(this HttpClient client, string url)
    {
        return JsonDocument.Parse(await client.GetStringAsync(url)).RootElement;
    }

    public static async Task<JsonElement> PostJson(this HttpClient client, string url, Dictionary<string, string> form)
    {
        var response = await client.PostAsync(url, new FormUrlEncodedContent(form));
        // The status code is not checked, so a body that is not JSON makes Parse throw.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    public static Task<JsonElement> Checkout(this HttpClient client, long addressId, string card)
    {
        // Billing and shipping use the same address. A card string starting with "{" is sent as
        // CreditCardInfo; anything else, such as "42", is sent as CcId.
        return client.PostJson("Order/CreateOrderNew", new Dictionary<string, string>
        {
            ["ValidationResponses"] = "[]", ["TotalTax"] = "1.50", ["TotalShipping"] = "8", ["shipViaCode"] = "UPS-G",
            ["BillingAddId"] = addressId.ToString(), ["ShippingAddId"] = addressId.ToString(), [card.StartsWith("{") ? "CreditCardInfo" : "CcId"] = card
        });
    }

    public static Task<JsonElement> AddToCart(this HttpClient client, string itemsJson)
    {
        return client.PostJson("Product/AddProductToCart", new Dictionary<string, string> { ["cItems"] = itemsJson });
    }
}
