using System.Web.Mvc;

namespace Eyewear_Store_System.Controllers
{
    public class ItemsController : Controller
    {
        // GET: Items/Details/5: opens the item on the buy page
        public ActionResult Details(int id)
        {
            Session["ItemId"] = id;
            return RedirectToAction("Buy", "Home");
        }
    }
}
