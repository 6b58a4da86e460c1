/*
 * Order management screens for a store: customers list their own orders, while staff search,
 * re-status and delete orders. Every staff action re-fills ViewBag.AllStatus and ViewBag.BranchId
 * before rendering the shared Index view, because that view's filter dropdowns read those entries.
 * Search is the only action that builds an order list for Index; the GET Index renders it empty,
 * and Edit and Delete render it with a ViewBag.Result message. All actions share the one db
 * context, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Eyewear_Store_System.Models;
using WebApplication1.Models;
using Microsoft.AspNet.Identity;

namespace Eyewear_Store_System.Controllers
{
    public class OrdersController : Controller
    {
        /// <summary>
        /// One context per controller instance; every query and save in the actions goes through
        /// it.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        // GET: Orders/GetOrdersByUser
        [Authorize]
        public ActionResult GetOrdersByUser()
        {
            // Only orders whose UserId matches the signed-in user are returned, so customers never
            // see other users' orders.
            var UserId = User.Identity.GetUserId();
          var orders = db.Orders.Where( a=> a.UserId == UserId);
            return View(orders.ToList());
        }


        // GET: Orders
        [Authorize(Roles = "Admins , Employees")]
        public ActionResult Index()
        {
            // Order.AllStatus is static; when it is null an Order is constructed and discarded
            // before the SelectList reads AllStatus. The other actions read AllStatus without this
            // check.
            if (Order.AllStatus == null)
            {
                new Order();
            }
            ViewBag.AllStatus = new SelectList(Order.AllStatus);
            List<SelectListItem> listItems = new SelectList(db.Branches, "Id", "BranchName").ToList();
            // The leading entry has an empty Value, so picking it posts BranchId as "", which
            // Search treats as no branch filter.
            listItems.Insert(0, (new SelectListItem { Text = "All Branches", Value = "" }));
            ViewBag.BranchId = listItems;
            return View();
        }

        [HttpPost]
        public ActionResult Index(List<Order> orders)
        {
            ViewBag.AllStatus = new SelectList(Order.AllStatus);
            List<SelectListItem> listItems = new SelectList(db.Branches, "Id", "BranchName").ToList();
            listItems.Insert(0, (new SelectListItem { Text = "All Branches", Value = "" }));
            ViewBag.BranchId = listItems;
            return View(orders);
        }

        // GET: Orders/Edit/5
        [Authorize(Roles = "Admins , Employees")]
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            var order = db.Orders.Find(id);
            if (order == null)
            {
                return HttpNotFound();
            }
            ViewBag.BranchId = new SelectList(db.Branches, "Id", "BranchName", order.BranchId);
            return View(order);
        }

        // POST: Orders/Edit/5
        [HttpPost]
        [Authorize(Roles = "Admins , Employees")]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(int Id,string Status)
        {
            var order = db.Orders.Find(Id);
            if (order == null)
            {
                return HttpNotFound();
            }
            // The status string is taken as posted and only this field is changed before saving.
            order.Status = Status;
            if (ModelState.IsValid)
            {
                db.Entry(order).State = EntityState.Modified;
                db.SaveChanges();
                // Unlike the other actions, this list has no leading "All Branches" entry.
                ViewBag.BranchId = new SelectList(db.Branches, "Id", "BranchName");
                ViewBag.AllStatus = new SelectList(Order.AllStatus);
                ViewBag.Result = "Edited";
                return View("Index");
            }
            return View(order);
        }

        // POST: Orders/Delete/5
        [Authorize(Roles = "Admins")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Order order = db.Orders.Find(id);
            if (order == null)
            {
                return HttpNotFound();
            }

            // Any exception thrown while removing or saving is caught, and Index is shown with
            // Result "Error" instead of "Deleted".
            try
            {
                db.Orders.Remove(order);
                db.SaveChanges();
                ViewBag.Result = "Deleted";
                ViewBag.AllStatus = new SelectList(Order.AllStatus);
                List<SelectListItem> listItems = new SelectList(db.Branches, "Id", "BranchName").ToList();
                listItems.Insert(0, (new SelectListItem { Text = "All Branches", Value = "" }));
                ViewBag.BranchId = listItems;
                return View("Index");

            }
            catch
            {
                ViewBag.Result = "Error";
                ViewBag.AllStatus = new SelectList(Order.AllStatus);
                List<SelectListItem> listItems = new SelectList(db.Branches, "Id", "BranchName").ToList();
                listItems.Insert(0, (new SelectListItem { Text = "All Branches", Value = "" }));
                ViewBag.BranchId = listItems;
                return View("Index");
            }
        }

    
        [HttpPost]
        [Authorize(Roles = "Admins , Employees")]
        public ActionResult Search(int? OrderId, string UserName, string ModelNumber, string AllStatus, string FromDate, string ToDate, string BranchId)
        {
            List<Order> orders = new List<Order>();
            // An empty date string falls back to a wide range; for example, FromDate "" gives
            // 2018-01-01. The comparisons below are strict, so orders dated exactly on a bound are
            // excluded.
            DateTime fDate = FromDate == "" ? new DateTime(2018, 01, 01) : Convert.ToDateTime(FromDate);
            DateTime tDate = ToDate == "" ? new DateTime(2060, 12, 31) : Convert.ToDateTime(ToDate);

            List<int> OrderIds;

            // With no OrderId every order id is allowed; with one, the list holds that id or
            // nothing, so an unknown id yields no results.
            if (OrderId == null)
            {
                OrderIds = db.Orders.Select(a => a.Id).ToList();
            }

            else
            {
                OrderIds = db.Orders.Where(a=> a.Id == OrderId).Select(a => a.Id).ToList();
            }
                // Employees are limited to their own branch: the BranchId argument is ignored and
                // their user record's BranchId is used instead.
                if (User.IsInRole("Employees"))
            {
                var id = User.Identity.GetUserId();
                var User_BranchId = db.Users.Find(id).BranchId;
                orders = db.Orders.Where(a => a.BranchId == User_BranchId && a.User.UserName.Contains(UserName) && a.Item.ModelNumber.Contains(ModelNumber) && a.Status.Contains(AllStatus) && (OrderIds.Contains(a.Id)) && a.Date > fDate && a.Date < tDate).ToList();
            }
            else
            {

               // BranchId arrives as a string, so it is compared with the branch id's string form;
               // "" matches every branch.
               orders = db.Orders.Where(a => (BranchId == "" || a.BranchId.ToString() == BranchId) &&  a.User.UserName.Contains(UserName) && a.Item.ModelNumber.Contains(ModelNumber) && a.Status.Contains(AllStatus) && (OrderIds.Contains(a.Id)) && a.Date > fDate && a.Date < tDate).ToList();
            }

             
                List<SelectListItem> listItems = new SelectList(db.Branches, "Id", "BranchName").ToList();
                listItems.Insert(0, (new SelectListItem { Text = "All Branches", Value = "" }));
                ViewBag.BranchId = listItems;

        
            ViewBag.AllStatus = new SelectList(Order.AllStatus);
            // Results are shown through the Index view, which also carries the refreshed
            // dropdowns.
            return View("Index", orders);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only managed disposal releases the context; the finalizer path skips it.
                db.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
