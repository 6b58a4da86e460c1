using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using WebApplication1.Models;

namespace WebApplication1.Controllers
{
    public class AccountController : Controller
    {
        private ApplicationDbContext db = new ApplicationDbContext();

        // GET: Account/Login
        public ActionResult Login()
        {
            return View();
        }

        // POST: Account/Login?ReturnUrl=...
        [HttpPost]
        public ActionResult Login(string UserName, string Password, string ReturnUrl)
        {
            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(db));
            ApplicationUser user = userManager.Find(UserName, Password);
            if (user == null)
            {
                ViewBag.Result = "Invalid user name or password.";
                return View();
            }
            SignIn(userManager, user);
            if (Url.IsLocalUrl(ReturnUrl))
            {
                return Redirect(ReturnUrl);
            }
            return RedirectToAction("Index", "Home");
        }

        public ActionResult LogOff()
        {
            HttpContext.GetOwinContext().Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
            Session.Clear();
            return RedirectToAction("Index", "Home");
        }

        // GET: Account/Register
        public ActionResult Register()
        {
            ViewBag.BranchId = new SelectList(db.Branches, "Id", "BranchName");
            ViewBag.UserType = new SelectList(db.Roles, "Name", "Name");
            return View();
        }

        // POST: Account/Register; an admin also picks the new user's role and branch
        [HttpPost]
        public ActionResult Register([Bind(Include = "UserName,Email,PhoneNumber,BranchId")] ApplicationUser applicationUser, string Password, string UserType)
        {
            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(db));
            bool byAdmin = User.IsInRole("Admins");
            if (!byAdmin)
            {
                applicationUser.BranchId = null;
            }
            IdentityResult result = userManager.Create(applicationUser, Password);
            if (!result.Succeeded)
            {
                ViewBag.Result = string.Join(" ", result.Errors);
                return Register();
            }
            if (byAdmin)
            {
                userManager.AddToRole(applicationUser.Id, UserType);
                TempData["Result"] = "Created";
                return RedirectToAction("Index", "ApplicationUsers");
            }
            userManager.AddToRole(applicationUser.Id, "Customers");
            SignIn(userManager, applicationUser);
            return RedirectToAction("Index", "Home");
        }

        private void SignIn(UserManager<ApplicationUser> userManager, ApplicationUser user)
        {
            var identity = userManager.CreateIdentity(user, DefaultAuthenticationTypes.ApplicationCookie);
            HttpContext.GetOwinContext().Authentication.SignIn(identity);
        }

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
