/*
 * Renders one view for every /Pages/{param} address and passes the param segment to it through
 * ViewBag.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace Shopping.Controllers
{
    public class PagesController : Controller
    {
        // GET: Pages
        public ActionResult Index(string param)
        {
            ViewBag.param = param;
            return View();
        }
    }
}
