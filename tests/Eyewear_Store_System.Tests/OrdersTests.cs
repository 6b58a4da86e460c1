using System.Linq;
using NUnit.Framework;

namespace Eyewear_Store_System.Tests
{
    public class OrdersTests
    {
        private static System.Collections.Generic.List<string> Search(Site staff, string userName, string status = "", string from = "", string to = "")
        {
            return Site.Rows(staff.Post("/Orders/Search", "OrderId", "", "UserName", userName, "ModelNumber", "", "AllStatus", status,
                "FromDate", from, "ToDate", to, "BranchId", ""));
        }

        [Test]
        public void SearchByUserStatusDateAndBranch()
        {
            string name;
            var customer = Site.NewCustomer(out name);
            var riverside = customer.BuyNow(1, 1, 2);
            var downtown = customer.BuyNow(3, 1, 1);
            var admin = Site.SignedIn("admin", "Admin123");
            Assert.That(Search(admin, name).Select(row => row.Split('|')[0]), Is.EquivalentTo(new[] { riverside, downtown }));
            Assert.That(Search(admin, "", "Paid"), Has.Some.StartWith(riverside + "|" + name + "|"));
            Assert.That(Search(admin, name, "Shipped"), Is.Empty);
            Assert.That(Search(admin, name, "", "2020-01-01", "2020-12-31"), Is.Empty);

            var employee = Site.SignedIn("employee", "Employee123");
            Assert.That(Search(employee, name).Select(row => row.Split('|')[0]), Is.EqualTo(new[] { downtown }));
        }

        [Test]
        public void EmployeeShipsAnOrder()
        {
            string name;
            var number = Site.NewCustomer(out name).BuyNow(2, 1, 1);
            var employee = Site.SignedIn("employee", "Employee123");
            var form = Site.Fields(employee.Get("/Orders/Edit/" + number));
            StringAssert.Contains("Edited", employee.Post("/Orders/Edit/" + number, form.Concat(new[] { "Status", "Shipped" }).ToArray()));
            Assert.That(Search(employee, name).Single(), Does.EndWith("|Shipped|Edit"));
        }

        [Test]
        public void OnlyAdminsDeleteOrders()
        {
            string name;
            var number = Site.NewCustomer(out name).BuyNow(2, 1, 1);
            var employee = Site.SignedIn("employee", "Employee123");
            employee.Post("/Orders/Delete/" + number, Site.Token(employee.Get("/Orders/Edit/" + number)));
            Assert.AreEqual("/Account/Login", employee.Path);
            Assert.That(Search(employee, name), Has.Count.EqualTo(1));

            var admin = Site.SignedIn("admin", "Admin123");
            admin.Get("/Orders/Delete/" + number);
            Assert.That(Search(admin, name), Has.Count.EqualTo(1));
            StringAssert.Contains("Deleted", admin.Post("/Orders/Delete/" + number, Site.Token(admin.Get("/Orders/Edit/" + number))));
            Assert.That(Search(admin, name), Is.Empty);
        }
    }
}
