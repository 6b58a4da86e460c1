/*
 * Serves the storefront's home pages and a buy-then-pay flow through one ApplicationDbContext.
 * Index puts the signed-in user's cart order count into Session["count"] and lists the categories,
 * and Contact sends a validated form as an HTML email over SMTP. Buying reads Session["ItemId"],
 * which is set elsewhere. GET Buy lists the branches that stock that item, POST Buy prices the
 * order, checks branch stock and keeps the order in Session["Order"], and Pay saves it, lowers the
 * stock and emails the customer. The calls must come in that order, because Pay reads only what
 * POST Buy left in session.
 */
using Eyewear_Store_System.Models;
using Microsoft.AspNet.Identity;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WebApplication1.Models;

namespace WebApplication1.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One context serves all actions of this controller instance and is released in Dispose.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();
        public ActionResult Index()
        {
            var userId = User.Identity.GetUserId();
            if (userId != null)
            {
                // The count is refreshed only while Session["cart"] is null.
                if (Session["cart"] == null)
                {
                    var status = Order.AllStatus[1];
                    var cart = db.Orders.Where(a => a.UserId == userId && a.Status == status).ToList();
                    // An empty cart stores null instead of 0. For example, three matching orders
                    // store 3 and none stores null.
                    if (cart.Count() == 0)
                    {
                        Session["count"] = null;
                    }
                    else
                    {
                        Session["count"] = cart.Count();
                    }
                }
                // Turns a stored 0 into null, so views see zero and no cart the same way.
                if (Session["count"] != null && (int)Session["count"] == 0)
                {
                    Session["count"] = null;
                }
            }
            return View(db.Categories.ToList());
        }
        public ActionResult About()
        {
            return View();
        }
        [HttpGet]
        public ActionResult Contact()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Contact(ContactModel contact)
        {
            if (ModelState.IsValid)
            {
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
                // The credentials come from app settings, and SendMail sets them up the same way.
                System.Net.NetworkCredential loginInfo = new System.Net.NetworkCredential("orders@shop.example", System.Web.Configuration.WebConfigurationManager.AppSettings["OrdersMailPassword"]);
                // The visitor's address is the sender, and the message goes to the shop's own
                // mailbox.
                mail.From = new System.Net.Mail.MailAddress(contact.Email);
                mail.To.Add(new System.Net.Mail.MailAddress("orders@shop.example"));
                mail.Subject = contact.Subject;
                mail.IsBodyHtml = true;
                string body = "Name : " + contact.Name + "<br>"
                    + "Email : " + contact.Email + "<br>"
                    + "Subject : " + contact.Subject + "<br>"
                    + "content : " + contact.Message + "";
                mail.Body = body;
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
                smtp.Credentials = loginInfo;
                // Any send failure is caught and shown as "Error" in ViewBag.Result. In both cases
                // the view is returned without the model.
                try
                {
                    smtp.Send(mail);
                    smtp.Dispose();
                    ViewBag.Result = "Sent";
                    return View();
                }
                catch
                {
                    ViewBag.Result = "Error";
                    return View();
                }
            }
            // Invalid input shows the form again with the submitted values and validation errors.
            return View(contact);
        }
        public ActionResult Buy()
        {
            // Without Session["ItemId"] the user is sent back to Index.
            if (Session["ItemId"] == null) return RedirectToAction("Index");
            var ItemId = (int)Session["ItemId"];
            ViewBag.ItemImage = db.Items.Find(ItemId).ItemImage;
            ViewBag.ItemPrice = db.Items.Find(ItemId).Price;
            // Branches are chosen by having a Quantities row for the item, whatever quantity it
            // holds.
            var BranchesIds = db.Quantities.Where(a => a.ItemId == ItemId).Select(a => a.BranchId).ToList();
            var branches = db.Branches.Where(a => BranchesIds.Contains(a.Id));
            ViewBag.BranchId = new SelectList(branches, "Id", "BranchName");
            return View();
        }
        [HttpPost]
        [Authorize]
        public ActionResult Buy(Order order)
        {
            var userId = User.Identity.GetUserId();
            if (Session["ItemId"] == null) return RedirectToAction("Index");
            int ItemId = (int)Session["ItemId"];
            order.ItemId = ItemId;
            order.UserId = userId;
            order.Date = DateTime.Now;
            // The total is quantity times the item's current price, so 2 items at 45 give 90.
            order.Price = order.Quantity * db.Items.Find(ItemId).Price;
            order.Status = Order.AllStatus[2];
            // SingleOrDefault expects at most one Quantities row for each item and branch pair.
            var stock = db.Quantities.Where(a => a.ItemId == ItemId && a.BranchId == order.BranchId).SingleOrDefault();
            if (stock == null || stock.ItemQuantity < order.Quantity)
            {
                ModelState.AddModelError("Quantity", "Not enough in stock at this branch.");
                // Calling Buy() rebuilds the form's ViewBag and keeps ModelState, so the error is
                // shown. The order is not kept.
                return Buy();
            }
            // The order is only held in session here, and nothing is saved until Pay.
            Session["Order"] = order;

            var item = db.Items.Find(order.ItemId);
            // The amount is in hundredths, so a price of 90 gives 9000.
            ViewBag.Amount = order.Price * 100;
            ViewBag.Name = "Pay" + order.Price + "$";
            ViewBag.Description = item.Color + " " + item.ItemType.CategoryName + " " + item.BrandName;
            ViewBag.Result = "click the button to pay for your order";
            // branches that stock the ordered item
            var BranchesIds = db.Quantities.Where(a => a.ItemId == ItemId).Select(a => a.BranchId).ToList();
            var branches = db.Branches.Where(a => BranchesIds.Contains(a.Id));
            ViewBag.BranchId = new SelectList(branches, "Id", "BranchName", order.BranchId);
            return View();
        }
        [Authorize]
        public ActionResult Pay()
        {
            // Pay takes the order only from session. Once it clears the session, later calls go to
            // Index until POST Buy runs again.
            Order order = (Order)Session["Order"];
            if (order == null) return RedirectToAction("Index");
            db.Orders.Add(order);
            var stock = db.Quantities.Where(a => a.ItemId == order.ItemId && a.BranchId == order.BranchId).SingleOrDefault();
            stock.ItemQuantity -= order.Quantity;
            // One SaveChanges stores both the new order and the lower stock. order.Id is read
            // after this call, so the email carries the Id of the saved order.
            db.SaveChanges();
            Session["Order"] = null;
            SendMail(order.Id, order.UserId);
            ViewBag.Result = "Added";
            // Reuses the Buy view, with ViewBag.Result set to "Added".
            return View("Buy");
        }
        /// <summary>
        /// Sends the confirmation to the email on the user's account. Unlike in Contact, send
        /// errors are not caught here and reach Pay.
        /// </summary>
        public void SendMail(int orderId, string userId)
        {
            var user = db.Users.Find(userId);
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
            System.Net.NetworkCredential loginInfo = new System.Net.NetworkCredential("orders@shop.example", System.Web.Configuration.WebConfigurationManager.AppSettings["OrdersMailPassword"]);
            mail.From = new System.Net.Mail.MailAddress("orders@shop.example");
            mail.To.Add(new System.Net.Mail.MailAddress(user.Email));
            mail.Subject = "Your order details";
            mail.IsBodyHtml = true;
            string body = "Your order number is: " + orderId + ""
                + "<br>You can check your order status from your account"
                + "<br>Thanks for your shopping.";
            mail.Body = body;
            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient();
            smtp.Credentials = loginInfo;
            smtp.Send(mail);
            smtp.Dispose();
        }

        /// <summary>
        /// The context is disposed only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
