using System;
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace Eyewear_Store_System.Tests
{
    public class UsersTests
    {
        private static string Search(Site staff, string searchName)
        {
            return staff.Post("/ApplicationUsers/Search", "searchName", searchName);
        }

        private static string Id(string page, string userName)
        {
            return Regex.Match(page, "<td>" + userName + "</td>[\\s\\S]*?/ApplicationUsers/Edit/([^\"]+)").Groups[1].Value;
        }

        [Test]
        public void SearchByNameBranchAndRole()
        {
            var employee = Site.SignedIn("employee", "Employee123");
            foreach (string searchName in new[] { "employee", "Downtown", "Employees" })
                Assert.That(Site.Rows(Search(employee, searchName)), Has.Some.EqualTo("employee|employee@shop.example||Downtown|"));
            Assert.That(Site.Rows(Search(employee, "Riverside")), Has.None.StartWith("employee|"));
        }

        [Test]
        public void AdminMovesAnEmployeeAndMakesThemAnAdmin()
        {
            var admin = Site.SignedIn("admin", "Admin123");
            string name = "s" + Guid.NewGuid().ToString("N").Substring(0, 10);
            StringAssert.Contains("Created", admin.Post("/Account/Register", "UserName", name, "Email", name + "@shop.example", "PhoneNumber", "555",
                "Password", "Staff123", "UserType", "Employees", "BranchId", "1"));
            Assert.AreEqual("/ApplicationUsers", admin.Path);
            string id = Id(Search(admin, name), name);
            var form = Site.Fields(admin.Get("/ApplicationUsers/Edit/" + id));
            StringAssert.Contains("Edited", admin.Post("/ApplicationUsers/Edit/" + id, form.Concat(new[] { "BranchId", "2", "UserType", "Admins" }).ToArray()));
            Assert.That(Site.Rows(Search(admin, name)), Has.Some.StartWith(name + "|" + name + "@shop.example|555|Riverside|"));

            var promoted = Site.SignedIn(name, "Staff123");
            promoted.Get("/Orders/Delete/0");
            Assert.AreEqual(System.Net.HttpStatusCode.NotFound, promoted.Status);
        }

        [Test]
        public void OnlyAdminsEditAndDeleteUsers()
        {
            string name;
            Site.NewCustomer(out name);
            var admin = Site.SignedIn("admin", "Admin123");
            string id = Id(Search(admin, name), name);
            var employee = Site.SignedIn("employee", "Employee123");
            foreach (string action in new[] { "Edit", "Delete" })
            {
                employee.Get("/ApplicationUsers/" + action + "/" + id);
                Assert.AreEqual("/Account/Login", employee.Path);
            }
            StringAssert.Contains("Deleted", admin.Get("/ApplicationUsers/Delete/" + id));
            Assert.That(Site.Rows(Search(admin, name)), Is.Empty);
        }
    }
}
