/*
 * Provides pages for listing, searching, editing and deleting user accounts through one Entity
 * Framework context per controller. The edit GET stores the user's password hash, security stamp
 * and current role name in session, keyed by user id. The edit POST reads those values back, so it
 * must follow a GET for the same id in the same session. It then saves the row and swaps the role
 * through Identity's UserManager. Each outcome re-renders Index with a ViewBag.Result flag.
 */
using Eyewear_Store_System.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using WebApplication1.Models;

namespace Eyewear_Store_System.Controllers
{
    public class ApplicationUsersController : Controller
    {
        /// <summary>
        /// Shared by every action and by the UserManager built in Edit POST; released in Dispose.
        /// </summary>
        private ApplicationDbContext db = new ApplicationDbContext();

        [Authorize(Roles = "Admins , Employees")]
        // GET: ApplicationUsers
        public ActionResult Index()
        {
            // TempData holds "Created" for one request; clearing it stops the flag from showing
            // again.
            if ((string)TempData["Result"] == "Created")
            {
                ViewBag.Result = "Created";
                TempData.Clear();
            }
            return View();

        }

        /// <summary>
        /// Renders whatever user list is posted back, with no lookup against the database.
        /// </summary>
        [HttpPost]
        public ActionResult Index(List <ApplicationUser> Users)
        {
            return View(Users);
        }

        [Authorize(Roles = "Admins")]
        // GET: ApplicationUsers/Edit/5
        public ActionResult Edit(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            ApplicationUser applicationUser = db.Users.Find(id);
            if (applicationUser == null)
            {
                return HttpNotFound();
            }
            // The keys are suffixed with the id so that edits of different users in one session do
            // not overwrite each other's saved values.
            Session["Password" + id] = applicationUser.PasswordHash;
            Session["SecurityStamp" + id] = applicationUser.SecurityStamp;
            // This assumes at most one role per user; SingleOrDefault throws if the user holds
            // several.
            IdentityUserRole UserRole = applicationUser.Roles.SingleOrDefault();
            var roleName = UserRole == null ? null : db.Roles.Find(UserRole.RoleId).Name;
            Session["OldRoleName" + id] = roleName;
            var Branches = new SelectList(db.Branches, "Id", "BranchName", applicationUser.BranchId).ToList();
            // The empty value at index 0 lets the form post a null branch.
            Branches.Insert(0, new SelectListItem { Text = "No Branch", Value = ""});
            ViewBag.BranchId = Branches;
            ViewBag.UserType = new SelectList(db.Roles, "Name", "Name", roleName);
            return View(applicationUser);
        }

        // POST: ApplicationUsers/Edit/5
        [Authorize(Roles = "Admins")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ApplicationUser applicationUser , string UserType)
        {
            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(db));
            // This is the role read by the matching GET; it is null when the user had no role.
            string roleName = (string)Session["OldRoleName" + applicationUser.Id];
            if (ModelState.IsValid)
            {
                // The saved hash and stamp replace the posted ones, so marking the entity Modified
                // does not change the login credentials.
                applicationUser.PasswordHash = Session["Password" + applicationUser.Id].ToString();
                applicationUser.SecurityStamp = Session["SecurityStamp" + applicationUser.Id].ToString();
                db.Entry(applicationUser).State = EntityState.Modified;
                db.SaveChanges();
                // The old role is removed before the new one is added, so the user ends up with
                // only the chosen role.
                if (roleName != null) userManager.RemoveFromRole(applicationUser.Id, roleName);//Old Role
                userManager.AddToRole(applicationUser.Id, UserType);//New Role
                ViewBag.Result = "Edited";
                return View("Index");
            }
            var Branches = new SelectList(db.Branches, "Id", "BranchName", applicationUser.BranchId).ToList();
            Branches.Insert(0, new SelectListItem { Text = "All Branches", Value = "" });
            ViewBag.BranchId = Branches;
            ViewBag.UserType = new SelectList(db.Roles, "Name", "Name", roleName);
            return View(applicationUser);
        }

        [Authorize(Roles = "Admins")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        // POST: ApplicationUsers/Delete/5
        public ActionResult Delete(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            ApplicationUser applicationUser = db.Users.Find(id);
            if (applicationUser == null)
            {
                return HttpNotFound();
            }
            // A failed save, for example one blocked by related rows, is reported as "Error" on
            // Index rather than thrown.
            try
            {
                db.Users.Remove(applicationUser);
                db.SaveChanges();
                ViewBag.Result = "Deleted";
                return View("Index");
            }
            catch
            {
                ViewBag.Result = "Error";
                return View("Index");
            }
            
        }

        [Authorize(Roles = "Admins , Employees")]
        [HttpPost]
        public ActionResult Search(string searchName)
        {
            // This matches a substring in user name, email or phone; exact branch and role names
            // add their users below.
            var result = db.Users.Where(a => a.UserName.Contains(searchName) || a.Email.Contains(searchName) || a.PhoneNumber.Contains(searchName)).ToList();
            // A user found by both text and branch or role appears once for each match.
            if (db.Branches.Select(a => a.BranchName).Contains(searchName))
            {
                
                var branch = db.Branches.Where(a => a.BranchName == searchName).SingleOrDefault();
                var branchUsers = db.Users.Where(a=>a.BranchId == branch.Id).ToList();
                result.AddRange(branchUsers);
            }
            if (db.Roles.Select(a => a.Name).Contains(searchName))
            {
                var role = db.Roles.Where(a => a.Name == searchName).SingleOrDefault();
                var roleUsers = db.Users.Where(a => a.Roles.Select(b=> b.RoleId).Contains (role.Id)).ToList();
                result.AddRange(roleUsers);
                
            }
            return View("Index",result);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This disposes the context only on an explicit dispose, not during finalization.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
