/*
 * Runs before each decorated action and only flags, never blocks. If the session has a token key
 * whose value is null, it stores an expiry message under Msg and lets the action run. A session
 * with no token key at all is left unchanged.
 */
using System.Web;
using System.Web.Mvc;

namespace Shopping.Filters
{
    public class CheckSessionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            bool blnTokenKeyMissing = true;
            var values = HttpContext.Current.Session.Keys;
            foreach (var key in values)
            {
                if (key.ToString() == "token")
                {
                    blnTokenKeyMissing = false;
                }
            }
            if (!blnTokenKeyMissing)
            {
                if (HttpContext.Current.Session["token"] == null)
                {
                    HttpContext.Current.Session["Msg"] = "Your session has been expired.Please login again.";
                }
            }
            base.OnActionExecuting(filterContext);
        }
    }
}
