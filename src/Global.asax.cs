/*
 * Runs once when the application starts. It enables TLS 1.0 through 1.2 for outgoing connections,
 * removes one entry from the application cache, then registers areas, routes and bundles. It also
 * stops the anti-forgery helper from adding the X-Frame-Options header.
 */
using App.BO;
using App.Common;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Net;


namespace Shopping
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            HttpContext.Current.Cache.Remove("DALLETECTempDB");
            AreaRegistration.RegisterAllAreas();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            BundleConfig.RegisterBundles(System.Web.Optimization.BundleTable.Bundles);
            System.Web.Helpers.AntiForgeryConfig.SuppressXFrameOptionsHeader = true;
        }
    }
}
