/*
 * Shows a share view for one product id, loading its details through the products business layer;
 * any exception is logged and answered with a 404.
 */
using ReadCheques;
using System;
using System.Web;
using System.Web.Mvc;
using App.BAL;
using App.BO;
using App.Common;

namespace Shopping.Controllers
{
    public class SocialShareController : Controller
    {
        private clsProductsBAL bal;
        /// <summary>
        /// Set when the controller is created, so the logged date is the instance's creation time,
        /// not the error time.
        /// </summary>
        string USDate = DateTime.Now.ToString();

        public ActionResult FaceBookProductshare(long ProductId)
        { 
            try
            {
            ShareProduct objProduct = new ShareProduct();
            bal = new clsProductsBAL();
            objProduct = bal.GetProductDetails(ProductId);
            return View(objProduct);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return HttpNotFound();
            }
        }

    }

}
