/*
 * Handles the store's invoices: listing and searching them with branch and insurance filters,
 * creating one from a JSON string posted by the page, looking up an item by model number,
 * returning one invoice with its eyes and items as JSON, and deleting. Every action uses the
 * single db context held by the controller, which Dispose releases. Create saves the invoice first
 * so it gets an Id, then attaches the two eye prescriptions and the item rows and saves again.
 * Index, Search and Delete all render the Index view and each rebuilds the same two dropdown lists
 * before doing so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using WebApplication1.Models;
using Eyewear_Store_System.Models;
using System.Data.Entity;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;

namespace Eyewear_Store_System.Controllers
{
    public class InvoicesController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every query in the action that runs.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        // GET: Invoices
        [Authorize(Roles = "Admins , Employees")]
        public ActionResult Index(List<Invoice> invoices)
        {

            // A first entry with an empty Value is added so the search form can post "" for branch
            // or insurance, which Search treats as no filter.
            var Branches = new SelectList(db.Branches, "Id", "BranchName").ToList();
            Branches.Insert(0, new SelectListItem { Text = "All Branches", Value = "" });
            ViewBag.BranchId = Branches;

            var insurances = new SelectList(db.Insurances, "Id", "Description").ToList();
            insurances.Insert(0, new SelectListItem { Text = "All Insurances", Value = "" });
            ViewBag.InsuranceId = insurances;

            return View(invoices);
        }

        // GET: Invoices/Create
        [Authorize(Roles = "Admins , Employees")]
        public ActionResult Create()
        {
            ViewBag.BranchId = new SelectList(db.Branches, "Id", "BranchName");
            ViewBag.InsuranceId = new SelectList(db.Insurances, "Id", "Description");
            return View();
        }

        // POST: Invoices/Create
        [Authorize(Roles = "Admins , Employees")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(string invoicejs)
        {
            // The current user's record is read only to decide which branch the new invoice
            // belongs to.
            string id = User.Identity.GetUserId();
            var user = db.Users.Find(id);

            // The result is read through dynamic, so members are resolved at runtime and the
            // posted JSON must carry client, insurance, total, rightEye, leftEye and items; branch
            // is needed only for users without a branch.
            dynamic invoice_obj = JsonConvert.DeserializeObject(invoicejs);
            Invoice new_inv = new Invoice();
            new_inv.ClientName = invoice_obj.client.name;
            new_inv.ClientPhoneNumber = invoice_obj.client.phone;
            // A user with a BranchId always records their own branch; only the other branch of the
            // conditional reads invoice_obj.branch, so it is never touched for those users.
            new_inv.BranchId = user.BranchId == null ? invoice_obj.branch.id : user.BranchId.Value;
            new_inv.InsuranceId = invoice_obj.insurance.id;
            new_inv.Discount = invoice_obj.insurance.discount;
            new_inv.Total = invoice_obj.total;
            // The date is taken from the server clock, not from the posted data.
            new_inv.Date = DateTime.Now;
            db.Invoices.Add(new_inv);
            // This first save fills in new_inv.Id, which each invoice item's InvoiceId copies
            // below.
            db.SaveChanges();

            // The last constructor argument is the only thing that separates the eyes: true here
            // and false for the left eye.
            EyePrescription RightEye = new EyePrescription((double)invoice_obj.rightEye.sphere, (double)invoice_obj.rightEye.cylinder,
                (double)invoice_obj.rightEye.axis, (double)invoice_obj.rightEye.addition, true);

            EyePrescription LeftEye = new EyePrescription((double)invoice_obj.leftEye.sphere, (double)invoice_obj.leftEye.cylinder,
                (double)invoice_obj.leftEye.axis, (double)invoice_obj.leftEye.addition, false);


            // New collections are set on the tracked invoice, so the next SaveChanges inserts both
            // eyes and every item along with it.
            new_inv.Eyes = new List<EyePrescription>();
            new_inv.Eyes.Add(RightEye);
            new_inv.Eyes.Add(LeftEye);

            new_inv.InvoiceItems = new List<InvoiceItem>();
            // Each posted item becomes its own row, so the same id sent twice yields two rows, not
            // a summed quantity.
            foreach (var item in invoice_obj.items)
            {

                InvoiceItem invoice_item = new InvoiceItem();
                invoice_item.ItemId = item.id;
                invoice_item.Quantity = item.quantity;
                invoice_item.InvoiceId = new_inv.Id;
                new_inv.InvoiceItems.Add(invoice_item);
            }

            
            // Writes the eye prescriptions and invoice items that were attached after the first
            // save.
            db.SaveChanges();
            return View();
        }
        
        // Post: Invoices/Create , Get Item by item modelNumber              
        [Authorize(Roles = "Admins , Employees")]
        [HttpPost]
        public ContentResult GetItemByModel(string model)
        {
            // Substring match, so a partial model number can match many items.
            var items = db.Items.Where(a => a.ModelNumber.Contains(model));
            // The shortest matching model number wins, so an exact match is preferred: searching
            // "AB1" among "AB1" and "AB12" returns "AB1". With no match FirstOrDefault gives null
            // and the response body is the JSON null.
            var my_item = items.Select(a => new { ModelNumber = a.ModelNumber,
                                                BrandName = a.BrandName,
                                                 Price = a.Price,
                                                 Id = a.Id,
                                                 Color=a.Color,
                                                 ItemType =a.ItemType.CategoryName}).OrderBy(a => a.ModelNumber.Length).FirstOrDefault();

            string resultText = Newtonsoft.Json.JsonConvert.SerializeObject(my_item, Formatting.None,
                         new JsonSerializerSettings()
                         {
                             ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                         });

            return Content(resultText, "application/json");
        }

        // GET: Invoices/GetInvoiceDetailsById/5
        [Authorize(Roles = "Admins , Employees")]
        public ContentResult GetInvoiceDetailsById(int? id)
        {
            // return Invoice with array of eyes and array of invoiceitem

            var invoices = db.Invoices.Where(a => a.Id == id); 

            // Id is the key, so at most one row matches; a null id matches none.
            var invoice = invoices.Select(a => new
            {
                InvoiceId = a.Id,
                ClientName = a.ClientName,
                ClientPhoneNumber = a.ClientPhoneNumber,
                Date = a.Date,
                Total = a.Total,
                Discount = a.Discount,
                BranchName = a.Branch.BranchName,
                InsuranceDescription = a.Insurance.Description
            }).SingleOrDefault();
            // The JSON null is returned directly, so the splice further down only ever runs on a
            // serialized object.
            if (invoice == null) return Content("null", "application/json");
            // Deferred query; it runs when it is serialized below.
            var eyes = db.EyePrescriptions.Where(a => a.InvoiceId == id);
            var eyesresult = eyes.Select( a=> new { EyeId = a.Id,
                                                    Sphere =a.Sphere,
                                                    Cylinder = a.Cylinder,
                                                    Axis = a.Axis,
                                                    Addition = a.Addition ,
                                                    IsRightEye =a.IsRightEye}); 

            // One entry per invoice item row, joined to its item; Price is the item's current
            // price from the Items table, not a value stored on the invoice. The filter on
            // InvoiceId runs after the projection.
            var invoiceItems = db.Items
                .Join(db.InvoiceItems, item => item.Id, invoiceitem => invoiceitem.ItemId,
                (item, invoiceitem) => new
                {
                    ItemId = item.Id ,
                    ModelNumber = item.ModelNumber , 
                    BrandName = item.BrandName,
                    Color = item.Color , 
                    ItemType = item.ItemType.CategoryName , 
                    Price = item.Price , 
                    Quantity = invoiceitem.Quantity,
                    InvoiceId = invoiceitem.InvoiceId
                }).Where(a => a.InvoiceId == id);

            string invoiceText = Newtonsoft.Json.JsonConvert.SerializeObject(invoice, Formatting.None,
                         new JsonSerializerSettings()
                         {
                             ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                         });

            string eyesText = Newtonsoft.Json.JsonConvert.SerializeObject(eyesresult, Formatting.None,
                            new JsonSerializerSettings()
                            {
                                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                            });

            string itemsText = Newtonsoft.Json.JsonConvert.SerializeObject(invoiceItems, Formatting.None,
                           new JsonSerializerSettings()
                           {
                               ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                           });

            // Drops the closing brace of the invoice object and appends the two arrays, e.g.
            // {"InvoiceId":5,...} becomes {"InvoiceId":5,..., "Eyes": [...],"Items": [...]}.
            string resultText = invoiceText.Substring(0, invoiceText.Length - 1) + ", \"Eyes\": " + eyesText + ",\"Items\": " + itemsText + "}";
            return Content(resultText, "application/json");
        }
        
        // POST: Invoices/Delete/5
        [Authorize(Roles = "Admins")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int? id)
        {
            // Deleting is limited to Admins by the attribute above.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Invoice invoice = db.Invoices.Find(id);
            if (invoice == null)
            {
                return HttpNotFound();
            }
            try
            {
                db.Invoices.Remove(invoice);
                db.SaveChanges();
                // Tells the Index view which outcome message to show.
                ViewBag.Result = "Deleted";


                var Branches = new SelectList(db.Branches, "Id", "BranchName").ToList();
                Branches.Insert(0, new SelectListItem { Text = "All Branches", Value = "" });
                ViewBag.BranchId = Branches;

                var insurances = new SelectList(db.Insurances, "Id", "Description").ToList();
                insurances.Insert(0, new SelectListItem { Text = "All Insurances", Value = "" });
                ViewBag.InsuranceId = insurances;

                // Renders Index with no model, so no invoice list is shown after a delete.
                return View("Index");
            }
            catch
            {
                // Any exception from Remove or SaveChanges ends here; the dropdowns are rebuilt so
                // the view renders the same way as on success.
                ViewBag.Result = "Error";

                var Branches = new SelectList(db.Branches, "Id", "BranchName").ToList();
                Branches.Insert(0, new SelectListItem { Text = "All Branches", Value = "" });
                ViewBag.BranchId = Branches;

                var insurances = new SelectList(db.Insurances, "Id", "Description").ToList();
                insurances.Insert(0, new SelectListItem { Text = "All Insurances", Value = "" });
                ViewBag.InsuranceId = insurances;

                return View("Index");
            }
        }
        
        // POST: Invoices/Search
        [Authorize(Roles = "Admins , Employees")]
        [HttpPost]
        public ActionResult Search(string ClientName ,string ClientPhoneNumber, string FromDate
            ,string ToDate ,string BranchId , string InsuranceId , int? InvoiceId)
        {
            List<Invoice> invoices = new List<Invoice>();
            // An empty FromDate or ToDate becomes a fixed wide bound; other text is parsed by
            // Convert.ToDateTime in the current culture and throws on bad input. The comparisons
            // below are strict, so a date-only ToDate parses to midnight and that day's invoices
            // fall outside the range.
            DateTime fDate = (FromDate ==  "") ? new DateTime(2018, 1, 1) : Convert.ToDateTime(FromDate) ;
            DateTime tDate = (ToDate == "") ? new DateTime(2060, 12, 31) : Convert.ToDateTime(ToDate);
            List<int> InvoiceIds;


            // With no InvoiceId every id is loaded and later sent to the query as a Contains list;
            // with one, the list holds that id or is empty, which then matches nothing.
            if (!InvoiceId.HasValue)
                InvoiceIds = db.Invoices.Select(a => a.Id).ToList();
            else
                InvoiceIds = db.Invoices.Where(a => a.Id == InvoiceId).Select(a => a.Id).ToList();


            // Employees are held to their own branch and the posted BranchId is ignored; a user in
            // both roles also takes this path.
            if (User.IsInRole("Employees"))
            {
                string id = User.Identity.GetUserId();
                int? User_BranchId = db.Users.Find(id).BranchId;
                // Contains on client name and phone does substring matching, so an empty string
                // matches every invoice.
                invoices = db.Invoices.Where(a => a.BranchId == User_BranchId && 
                                                    a.ClientName.Contains(ClientName) && 
                                                    a.ClientPhoneNumber.Contains(ClientPhoneNumber) && 
                                                    (InsuranceId == "" || a.Insurance.Id.ToString() == InsuranceId)
                                                    && InvoiceIds.Contains(a.Id)
                                                    && a.Date > fDate && a.Date < tDate).ToList();
            }
            else
            {
                // Branch and insurance ids are compared as strings, and "" skips that filter.
                invoices = db.Invoices.Where(a => (BranchId == "" || a.BranchId.ToString() == BranchId) && 
                                                    a.ClientName.Contains(ClientName) && 
                                                    a.ClientPhoneNumber.Contains(ClientPhoneNumber) && 
                                                    (InsuranceId == "" || a.Insurance.Id.ToString() == InsuranceId)
                                                    && InvoiceIds.Contains(a.Id)
                                                    && a.Date > fDate && a.Date < tDate).ToList();
            }

            var Branches = new SelectList(db.Branches, "Id", "BranchName").ToList();
            // Same lists as Index, rebuilt because the view needs them after a post.
            Branches.Insert(0, new SelectListItem { Text = "No Branch", Value = "" });
            ViewBag.BranchId = Branches;

            var insurances = new SelectList(db.Insurances, "Id", "Description").ToList();
            insurances.Insert(0, new SelectListItem { Text = "All Insurances", Value = "" });
            ViewBag.InsuranceId = insurances;


            // Index is rendered with the filtered list as its model.
            return View("Index",invoices);
        }
        
        /// <summary>
        /// Runs when MVC disposes the controller, closing the shared context.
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
