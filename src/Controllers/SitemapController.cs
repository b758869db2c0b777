/*
 * Serves an XML sitemap. The controller adds two fixed site pages, then one entry per product from
 * the cache list stored under "products", and writes the Sitemap straight to the response with
 * XmlSerializer. Sitemap keeps its entries in an ArrayList and exposes them as an array, so each
 * entry is serialized as a url element under the urlset root.
 */
using ReadCheques;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using App.BO;
using System.Xml.Serialization;
using System.Xml;
using CacheImplementation;

namespace Shopping.Controllers
{
    public class SitemapController : Controller
    {
        public ICacheProvider Cache { get; set; }
        public SitemapController()
            : this(new DefaultCacheProvider()) { }

        public SitemapController(ICacheProvider cacheProvider)
        {
            Cache = cacheProvider;
        }
        // GET: Sitemap
        public ActionResult Index()
        {
            Sitemap sitemap;
            List<Product> productList;
            XmlSerializer serializer;
            sitemap = new Sitemap();

            sitemap.Add(new Location
            {
                Url = "https://www.shop.example/Shopping/",
                LastModified = DateTime.UtcNow.AddDays(-1)
            });

            sitemap.Add(new Location
            {
                Url = "https://www.shop.example/Shopping/sitemap.html",
                ChangeFrequency = Location.eChangeFrequency.daily,
                Priority = 0.8
            });

            // If the cache holds nothing under this key, or holds another type, the as cast yields
            // null and only the two fixed entries are written.
            productList = Cache.Get("products") as List<Product>;
           
            if (productList != null && productList.Count > 0)
            {
                for (int ct = 0; ct < productList.Count; ct++)
                {
                    // UrlEncode turns spaces into plus signs, which then become hyphens: product
                    // 12 named "Red Mug" gives .../viewproduct/12/Red-Mug.
                    sitemap.Add(new Location
                    {
                        Url = "https://www.shop.example/Shopping/Product/viewproduct/" + productList[ct].ProductId.ToString() + "/" + HttpUtility.UrlEncode(productList[ct].ProductName).Replace("+", "-")
                    }
                        );
                }
            }

            Response.Clear();
            serializer = new XmlSerializer(typeof(Sitemap));
            Response.ContentType = "text/xml";
            serializer.Serialize(Response.Output, sitemap);
            // Response.End ends the request after the XML, so the view result below is not what
            // the client receives.
            Response.End();
            return View();
        }

    }

    [XmlRoot("urlset", Namespace = "http://www.sitemaps.org/schemas/sitemap/0.9")]
    public class Sitemap
    {
        ArrayList map;
        public Sitemap()
        {
            map = new ArrayList();
        }
        [XmlElement("url")]
        public Location[] Locations
        {
            get
            {
                // The getter copies into a new array, so changing the returned array leaves the
                // stored entries unchanged.
                Location[] locs = new Location[map.Count];
                map.CopyTo(locs);
                return locs;
            }
            set
            {
                // Assigning null keeps the existing entries, while a non-null array replaces all
                // of them.
                if (value == null) return;
                map.Clear();
                foreach (Location loc in value)
                    map.Add(loc);
            }
        }

        public int Add(Location item)
        {
            return map.Add(item);
        }
    }
}
