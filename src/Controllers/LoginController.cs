/*
 * Sends visitors to the external sign-on login and handles logging out of it. Vendor credentials
 * and URLs are read from app settings into fields each time the controller is created. Index
 * passes a ct value on to Home's Index, which performs the token login. Without a ct, Index builds
 * a return address from the current URL and redirects to the sign-on page. Logout ends the sign-on
 * session for the stored ct, then resets the local session.
 */
using App.BAL;
using App.BAL.Providers;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Shopping.Controllers
{
    public class LoginController : Controller
    {
        private string SSOWebReferenceURL = System.Configuration.ConfigurationManager.AppSettings["SSOWebReferenceURL"];
        private string VendorUserName = System.Configuration.ConfigurationManager.AppSettings["VendorUsername"];
        private string VendorPassword = System.Configuration.ConfigurationManager.AppSettings["VendorPassword"];
        private string VendorBlock = System.Configuration.ConfigurationManager.AppSettings["VendorBlock"];
        private string VendorIdentifier = System.Configuration.ConfigurationManager.AppSettings["VendorIdentifier"];
        private string ApplicationURL = System.Configuration.ConfigurationManager.AppSettings["ApplicationUrl"];

        // GET: Login
        public ActionResult Index()
        {
            // A ct in the request is handed to Home for the token login, so the visitor is not
            // sent to the sign-on page again.
            if (!string.IsNullOrEmpty(Request["ct"]))
                return RedirectToAction("Index", "Home", new { ct = Request["ct"] });
            HandleSSORedirection();
            // If no redirect URL came back, the response is empty.
            return new EmptyResult();
        }

        public ActionResult Logout()
        {
            try
            {
                LogoutCustomer();
                return RedirectToAction("Index", "Home");
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + DateTime.Now + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                Session.Clear();
                Session.Abandon();
                return RedirectToAction("Index", "Home");
            }
        }

        private void LogoutCustomer()
        {
            try
            {
                // The sign-on logout is called only when a ct was stored during login. The local
                // session is cleared either way.
                if (!string.IsNullOrEmpty(Convert.ToString(Session["ct"])))
                {
                    new CustomerProvider().SSOCustomerLogout(VendorUserName, VendorPassword, Convert.ToString(Session["ct"]));
                }
                Session.Clear();
                Session.Abandon();
                // Set after Abandon, so the value goes into the session state still attached to
                // this request.
                Session["SSOAutoLoginCheck"] = "Y";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void HandleSSORedirection()
        {
            try
            {
                string strBackURL = Request.Url.ToString();
                // Removes the ten characters of "ctl=logoff" from the return address, then
                // URL-encodes the result for use as a parameter of the sign-on URL.
                string encodedBackURL = Server.UrlEncode(strBackURL.IndexOf("ctl=logoff") > -1 ? strBackURL.Remove(strBackURL.IndexOf("ctl=logoff"), 10) : strBackURL);
                string ssoLoginURL = System.Configuration.ConfigurationManager.AppSettings["SSOLoginURL"].ToString();
                string ssomobileloginurl = new CustomerProvider().GetSSORedirectURL(ssoLoginURL, encodedBackURL, VendorPassword, VendorBlock, VendorIdentifier, VendorUserName);
                if (!string.IsNullOrEmpty(ssomobileloginurl))
                {
                    Response.Redirect(ssomobileloginurl);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
