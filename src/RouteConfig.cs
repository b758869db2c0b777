/*
 * Maps incoming URLs to controllers and actions. Routes are tried in the order they are added, and
 * the first pattern that fits wins. The fixed addresses sitemap.xml, AboutUs and Listing are added
 * before the general pattern so they are matched first. Paths with three or four segments go to
 * the ViewProductId and ViewProduct routes.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Shopping
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd handler requests out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("Pages", "Pages/{param}",
                         new { controller = "Pages", action = "Index", param = "" });

            routes.MapRoute("Sitemap", "sitemap.xml",
                         new { controller = "Sitemap", action = "Index" });
            routes.MapRoute("AboutUs", "AboutUs",
                        new { controller = "Home", action = "AboutUs" });
            routes.MapRoute("Listing", "Listing",
                         new { controller = "Home", action = "Index", id = UrlParameter.Optional });

            // Both segments have defaults, so "/" goes to Home's Home action and "/Product" goes
            // to Product's Home action.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}",
                defaults: new { controller = "Home", action = "Home", id = UrlParameter.Optional }
            );
            routes.MapRoute(name: "ViewProductEmpty", url: "{controller}/{action}",
                defaults: new { controller = "Product", action = "ViewProduct" });
            // The third segment becomes Id, so /Product/ViewProduct/42 passes Id "42". The next
            // route adds a fourth segment as ProductName.
            routes.MapRoute(name: "ViewProductId", url: "{controller}/{action}/{Id}",
                defaults: new
                {
                    controller = "Product",
                    action = "ViewProduct",
                    Id = ""
                });
            routes.MapRoute(name: "ViewProduct", url: "{controller}/{action}/{Id}/{ProductName}",
                defaults: new
                {
                    controller = "Product",
                    action = "ViewProduct",
                    Id = "",
                    ProductName = ""
                });
        }
    }
}
