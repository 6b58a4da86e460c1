using NUnit.Framework;

namespace Eyewear_Store_System.Tests
{
    public class AccountTests
    {
        [Test]
        public void AdminSignsInAndOpensAnAdminsPage()
        {
            var admin = Site.SignedIn("admin", "Admin123");
            StringAssert.Contains("Sign out", admin.Get("/"));
            admin.Get("/ApplicationUsers/Edit/0");
            Assert.AreEqual("/ApplicationUsers/Edit/0", admin.Path);
            Assert.AreEqual(System.Net.HttpStatusCode.NotFound, admin.Status);
        }

        [Test]
        public void WrongPasswordIsRefused()
        {
            var site = new Site();
            StringAssert.Contains("Invalid user name or password", site.Post("/Account/Login", "UserName", "admin", "Password", "wrong"));
            StringAssert.DoesNotContain("Sign out", site.Get("/"));
        }

        [Test]
        public void NewCustomerRegistersAndIsSignedIn()
        {
            string userName;
            var customer = Site.NewCustomer(out userName);
            StringAssert.Contains(userName + " <a href=\"/Account/LogOff\">Sign out</a>", customer.Get("/"));
            customer.Get("/ApplicationUsers/Edit/0");
            Assert.AreEqual("/Account/Login", customer.Path);
        }
    }
}
