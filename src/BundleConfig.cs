/*
 * Registers the script and style bundles that the views reference by virtual path, so each group
 * of files is served as one combined response under its bundle name. Application start calls
 * RegisterBundles once, passing the global bundle table. Within each Include call, files are
 * concatenated in the order they are listed, which matters for scripts that depend on earlier
 * ones.
 */
using System.Web.Optimization;

namespace Shopping
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            // jQuery comes first and the migrate script right after it, because the plugins listed
            // later extend the jQuery object and need it to exist when their code runs.
            bundles.Add(new ScriptBundle("~/bundles/angular").Include(
                   
                "~/Scripts/jquery-1.11.2.js",
                "~/Scripts/jquery-migrate-1.2.1.min.js",
               
                "~/Scripts/app/angular.min.js",
                "~/Scripts/jquery-ui.js",
                "~/Scripts/html5.js",
                "~/Scripts/mobile-nav.js",
                "~/Scripts/angular-tooltip-min.js",
                "~/Scripts/jquery.slider.js",                
                "~/Scripts/jquery.alerts.js"));

            bundles.Add(new ScriptBundle("~/bundles/viewprod").Include(
                "~/Scripts/smoothproducts.min.js",
                "~/Scripts/jquery.elevatezoom.js",
                "~/Scripts/jquery.MetaData.js",
                "~/Scripts/jquery.rating.js"));

            // app.js is listed before the directory includes so that its code runs before the
            // controllers, filters and services. The true flag also pulls in .js files from
            // subfolders.
            bundles.Add(new ScriptBundle("~/bundles/app")
                .Include("~/Scripts/app/app.js", "~/Scripts/app/custom_Js.js", "~/Scripts/app/angular-cookies.min.js")
                .IncludeDirectory("~/Scripts/app/Controllers", "*.js", true)
                .IncludeDirectory("~/Scripts/app/filters", "*.js", true)
                .IncludeDirectory("~/Scripts/app/Services", "*.js", true));

            // Style sheets load in the listed order, so a later file's rules override an earlier
            // file's rules of equal specificity.
            bundles.Add(new StyleBundle("~/Content/styles").Include(               
                "~/Content/style.css",               
                "~/Content/mobile-nav.css",  
                "~/Content/responsive.css",              
                "~/Content/sorting.css",                
                "~/Content/jquery-ui.css",
                "~/Content/jquery.alerts.css",
                 "~/Content/smoothproducts.css"              
               ));
        }
    }
}
