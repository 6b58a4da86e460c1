/*
 * Keeps a shopping cart of Order objects in the session under "cart", with "count" tracking the
 * number of entries and "ItemId" carrying the item being added or edited between requests. Add and
 * Edit build a fresh order priced from the item's unit price, and they replace any entry for the
 * same item, so each item appears at most once. MyCart reloads the user's stored orders in status
 * AllStatus[1] when the session holds no cart. Save reconciles the session list with those stored
 * orders and their Cart row. BuyCart totals the cart and checks branch stock; Pay then saves in
 * "pay" mode, mails the user and clears the session.
 */
using Eyewear_Store_System.Models;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Permissions;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using WebApplication1.Models;

namespace Eyewear_Store_System.Controllers
{
    public class CartController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every action and released in Dispose.
        /// </summary>
        ApplicationDbContext db = new ApplicationDbContext();



        /// <summary>
        /// Only Quantity and BranchId come from the posted order; the item is read from
        /// Session["ItemId"], and without one nothing changes and the user is sent home.
        /// </summary>
        public ActionResult Add(Order myOrder)
        {
            string uid = User.Identity.GetUserId();

            if (Session["ItemId"] == null) return RedirectToAction("Index", "Home");
            int ItemId = (int)Session["ItemId"];
            Order order = new Order();
            order.ItemId = ItemId;
            order.UserId = uid;
            order.Date = DateTime.Now;
            order.Quantity = myOrder.Quantity;
            // Price is the line total, quantity times unit price: 3 units at 20 give 60.
            order.Price = order.Quantity * db.Items.Find(ItemId).Price;
            order.BranchId = myOrder.BranchId;
            // AllStatus[1] marks an order still in the cart; MyCart, Delete and Save query stored
            // orders by this same value, and paying moves an order to AllStatus[2].
            order.Status = Order.AllStatus[1];

            if (Session["cart"] == null)
            {
                List<Order> Cart = new List<Order>();
                Cart.Add(order);
                Session["cart"] = Cart;
                ViewBag.cart = Cart.Count();
                // A new cart list always starts with one entry.
                Session["count"] = 1;

            }
            else
            {
                List<Order> Cart = (List<Order>)Session["cart"];
                // An existing entry for the item is replaced rather than duplicated, so "count"
                // stays the same on this path.
                if (Cart.Select(a => a.ItemId).Contains(order.ItemId))
                {
                    Cart.RemoveAll(a => a.ItemId == order.ItemId);
                    Cart.Add(order);
                    Session["cart"] = Cart;
                    ViewBag.cart = Cart.Count();
                }
                else
                {
                    Cart.Add(order);
                    Session["cart"] = Cart;
                    ViewBag.cart = Cart.Count();
                    // Convert.ToInt32 turns a null "count" into 0, so a count cleared by Delete
                    // restarts at 1.
                    Session["count"] = Convert.ToInt32(Session["count"]) + 1;
                }


            }

            return RedirectToAction("Index", "Home");
        }

        public ActionResult MyCart()
        {
            // With no session cart, the user's stored cart orders are loaded and become the
            // session cart, so later actions work on them.
            if (Session["cart"] == null)
            {
                string UserId = User.Identity.GetUserId();
                string status = Order.AllStatus[1];
                List<Order> savedOrders = db.Orders.Where(a => a.UserId == UserId && a.Status == status).ToList();
                if (savedOrders.Count() == 0)
                {
                    ViewBag.Empty = "yes";
                    return View();
                }

                Session["cart"] = savedOrders;
                Session["count"] = savedOrders.Count();
                return View(savedOrders);

            }

            // An existing but empty session list is flagged through ViewBag.Empty.
            List<Order> Cart = (List<Order>)Session["cart"];
            if (Cart != null)
            {
                if (Cart.Count() == 0)
                {
                    ViewBag.Empty = "yes";
                }
            }
            else
                ViewBag.Empty = "yes";
            return View(Cart);
        }

        /// <summary>
        /// Removes the item both from the session list and from the stored cart orders of the
        /// current user.
        /// </summary>
        public ActionResult Delete(int ItemId)
        {
            if (Session["cart"] == null) return RedirectToAction("MyCart");

            List<Order> Cart = (List<Order>)Session["cart"];
            Cart.RemoveAll(a => a.ItemId == ItemId);

            string userId = User.Identity.GetUserId();
            string status = Order.AllStatus[1];
            // SingleOrDefault expects at most one stored cart order per item for this user and
            // throws if there are more.
            Order toRemove = db.Orders.Where(a => a.ItemId == ItemId && a.UserId == userId && a.Status == status).SingleOrDefault();
            if (toRemove != null)
            {
                var cartId = toRemove.CartId;
                Cart cart = db.Carts.Find(cartId);
                db.Orders.Remove(toRemove);


                // The Cart row is deleted only when the session list has become empty; the
                // remaining stored orders are not counted.
                if (Cart.Count == 0)
                {

                    db.Carts.Remove(cart);
                }
                db.SaveChanges();
            }



            Session["cart"] = Cart;
            // When the count reaches zero it is set to null, so Add's Convert restarts from 0 and
            // the view receives ViewBag.Deleted.
            Session["count"] = (int)Session["count"] - 1;

            if ((int)Session["count"] == 0)
            {
                Session["count"] = null;
                ViewBag.Deleted = "yes";
            }

            ViewBag.Result = "Deleted";
            return View("MyCart", Cart);
        }

        /// <summary>
        /// Stores the item in the session for the POST, and offers only branches that have a
        /// Quantities row for this item, with the order's current branch preselected.
        /// </summary>
        public ActionResult Edit(int ItemId)
        {
            if (Session["cart"] == null) return RedirectToAction("MyCart");
            List<Order> Cart = (List<Order>)Session["cart"];
            Session["ItemId"] = ItemId;
            Order toReturn = Cart.Find(a => a.ItemId == ItemId);

            List<int> BranchesIds = db.Quantities.Where(a => a.ItemId == ItemId).Select(a => a.BranchId).ToList();
            IQueryable<Branch> branches = db.Branches.Where(a => BranchesIds.Contains(a.Id));

            ViewBag.BranchId = new SelectList(branches, "Id", "BranchName", toReturn.BranchId);
            ViewBag.ItemPrice = db.Items.Find(ItemId).Price;
            ViewBag.OrderPrice = toReturn.Price;
            ViewBag.ItemImage = db.Items.Find(ItemId).ItemImage;

            return View(toReturn);
        }

        /// <summary>
        /// The removal uses the posted ItemId, while the new order takes its item from
        /// Session["ItemId"] set by the GET action; the count is left unchanged.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(Order myOrder)
        {
            if (Session["cart"] == null) return RedirectToAction("MyCart");
            string uid = User.Identity.GetUserId();

            int ItemId = (int)Session["ItemId"];
            Order order = new Order();
            order.ItemId = ItemId;
            order.UserId = uid;
            order.Date = DateTime.Now;
            order.Quantity = myOrder.Quantity;
            order.Price = order.Quantity * db.Items.Find(ItemId).Price;
            order.BranchId = myOrder.BranchId;
            order.Status = Order.AllStatus[1];


            List<Order> Cart = (List<Order>)Session["cart"];
            Cart.RemoveAll(a => a.ItemId == myOrder.ItemId);
            Cart.Add(order);
            Session["cart"] = Cart;
            ViewBag.cart = Cart.Count();
            ViewBag.Result = "Edited";

            return View("MyCart", Cart);
        }


        /// <summary>
        /// Writes the session cart to the database; with source "pay" it also moves orders to
        /// AllStatus[2] and takes their quantities out of branch stock.
        /// </summary>
        [Authorize]
        public ActionResult Save(string source = "save")
        {
            if (Session["cart"] == null) return RedirectToAction("MyCart");
            List<Order> Cart = (List<Order>)Session["cart"];

            string UserId = User.Identity.GetUserId();
            string status = Order.AllStatus[1];
            List<Order> savedOrders = db.Orders.Where(a => a.UserId == UserId && a.Status == status).ToList();


            if (savedOrders.Count() > 0)
            {
                // All stored cart orders share one Cart row, taken from the first of them.
                var cartId = savedOrders.ElementAt(0).CartId;
                Cart cart = db.Carts.Find(cartId);


                //Update Old Orders

                foreach (Order order in Cart)
                {
                    // Each session order falls into one of three cases: stored and unchanged,
                    // stored but changed, or not stored yet.
                    if (savedOrders.Select(a => a.ItemId).Contains(order.ItemId))
                    {
                        Order toUpdate = savedOrders.Where(a => a.ItemId == order.ItemId).SingleOrDefault();
                        Order toCheck = Cart.Where(a => a.ItemId == order.ItemId).SingleOrDefault();
                        // An unchanged stored order is touched only when paying.
                        if (toUpdate.BranchId == toCheck.BranchId && toUpdate.Quantity == toCheck.Quantity)
                        {
                            if (source == "pay")
                            {
                                toUpdate.Status = Order.AllStatus[2];
                                // Stock drops by the ordered quantity: 10 in stock and 3 ordered
                                // leave 7.
                                db.Quantities.Where(a => a.ItemId == toUpdate.ItemId && a.BranchId == toUpdate.BranchId).SingleOrDefault().ItemQuantity -= toUpdate.Quantity;
                                db.SaveChanges();
                            }
                            continue;
                        }
                        else
                        {
                            // The stored order takes the session values first, so stock is taken
                            // from the newly chosen branch.
                            toUpdate.Quantity = toCheck.Quantity;
                            toUpdate.BranchId = toCheck.BranchId;
                            toUpdate.Price = toCheck.Price;
                            if (source == "pay")
                            {
                                toUpdate.Status = Order.AllStatus[2];
                                db.Quantities.Where(a => a.ItemId == toUpdate.ItemId && a.BranchId == toUpdate.BranchId).SingleOrDefault().ItemQuantity -= toUpdate.Quantity;
                            }
                            db.SaveChanges();
                            continue;
                        }
                    }

                    else
                    {
                        if (source == "pay")
                        {
                            order.Status = Order.AllStatus[2];
                            db.Quantities.Where(a => a.ItemId == order.ItemId && a.BranchId == order.BranchId).SingleOrDefault().ItemQuantity -= order.Quantity;
                        }
                        // A new order is attached to the existing Cart row and inserted by
                        // SaveChanges.
                        cart.Orders.Add(order);
                        db.SaveChanges();
                        continue;
                    }

                }

                //Remove saved orders that are no longer in the cart

                foreach (Order savedOrder in savedOrders.ToList())
                {
                    // Stored orders whose item has left the session cart are deleted; the loop
                    // runs over a ToList copy because savedOrders is changed inside it.
                    if (!Cart.Select(a => a.ItemId).Contains(savedOrder.ItemId))
                    {
                        savedOrders.Remove(savedOrder);
                        db.Orders.Remove(savedOrder);
                        db.SaveChanges();
                    }

                }

                //To remove cart if Empty

                if (cart.Orders.Count == 0)
                {
                    // A Cart row whose orders have all been deleted is removed as well.
                    db.Carts.Remove(cart);
                    db.SaveChanges();
                }
            }

            else
            {
                // With no stored cart orders, a new Cart row is created holding every session
                // order, and all of it is written in one SaveChanges.
                Cart ToAdd = new Cart();
                ToAdd.UserId = User.Identity.GetUserId();
                ToAdd.Orders = new List<Order>();

                foreach (Order order in Cart)
                {
                    if (source == "pay")
                    {
                        order.Status = Order.AllStatus[2];
                        db.Quantities.Where(a => a.ItemId == order.ItemId && a.BranchId == order.BranchId).SingleOrDefault().ItemQuantity -= order.Quantity;
                    }
                    ToAdd.Orders.Add(order);
                }
                db.Carts.Add(ToAdd);
                db.SaveChanges();
            }
            // In pay mode the view gets no model; Pay sets the result and clears the session.
            if (source == "pay")
                return View("MyCart");

            ViewBag.Result = "Saved";
            return View("MyCart", Cart);

        }

        /// <summary>
        /// Sums order prices and stops at the first order whose branch lacks the ordered quantity,
        /// showing which branch and item failed.
        /// </summary>
        [Authorize]
        public ActionResult BuyCart()
        {
            if (Session["cart"] == null) return RedirectToAction("MyCart");
            List<Order> Cart = (List<Order>)Session["cart"];
            double total = 0;
            foreach (Order item in Cart)
            {
                total += item.Price;
                if (!db.Quantities.Any(a => a.ItemId == item.ItemId && a.BranchId == item.BranchId && a.ItemQuantity >= item.Quantity))
                {
                    ViewBag.Result = "Not enough in stock at branch " + item.BranchId + " for item " + item.ItemId + ".";
                    return View("MyCart", Cart);
                }
            }

            // Amount is the total times 100: a total of 12.5 gives 1250.
            ViewBag.Amount = (total) * 100;
            ViewBag.Name = "Pay " + total + "$";
            ViewBag.Description = "Pay for " + Cart.Count() + " items";
            ViewBag.Result = "PayButton";

            return View("MyCart");
        }

        [Authorize]
        public ActionResult Pay()
        {
            if (Session["cart"] == null) return RedirectToAction("MyCart");
            // Save runs first, so orders are stored and stock is reduced before the mail is sent.
            Save("pay");
            SendMail(User.Identity.GetUserId());

            // Clearing the session makes the next MyCart reload only AllStatus[1] orders, and the
            // paid orders no longer have that status.
            Session["cart"] = null;
            Session["count"] = null;
            ViewBag.Result = "Added";           
            return View("MyCart");
        }




        /// <summary>
        /// Looks up the user's email address and sends a fixed HTML message, authenticating with
        /// the password from the ShopMailerPassword app setting.
        /// </summary>
        public void SendMail(string userId)
        {
            ApplicationUser user = db.Users.Find(userId);
            MailMessage mail = new MailMessage();
            NetworkCredential cred = new NetworkCredential("shop.mailer@mail.example", System.Web.Configuration.WebConfigurationManager.AppSettings["ShopMailerPassword"]);
            mail.From = new MailAddress("shop.mailer@mail.example");
            mail.To.Add(new MailAddress(user.Email));
            mail.Subject = "Your order details";
            mail.IsBodyHtml = true;
            string body = "You can check your orders status from your account<br>" + "Thanks for your shopping.";
            mail.Body = body;
            // The parameterless SmtpClient takes its host and port from the application's mail
            // settings; a failed Send throws into Pay after Save has already committed.
            SmtpClient smtp = new SmtpClient();
            smtp.Credentials = cred;
            smtp.Send(mail);
            smtp.Dispose();
        }

        /// <summary>
        /// Releases the shared context when the controller is disposed.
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
