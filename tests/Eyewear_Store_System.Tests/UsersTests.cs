/*
 * Drives the user-management pages through signed-in Site sessions and checks the tables they
 * render. Search posts a term to the search page, and Id pulls a user's key from the Edit link
 * after that user's name cell, so tests can reach edit and delete pages by key. Table rows are
 * compared as pipe-joined cell strings, starting with name, email, phone and branch. Tests that
 * change data first create their own randomly named user.
 */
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
            // The lazy match stops at the first Edit link after the name cell, the one in that
            // user's row. With no match the result is an empty string.
            return Regex.Match(page, "<td>" + userName + "</td>[\\s\\S]*?/ApplicationUsers/Edit/([^\"]+)").Groups[1].Value;
        }

        [Test]
        public void SearchByNameBranchAndRole()
        {
            var employee = Site.SignedIn("employee", "Employee123");
            // The same row must come back whether the term is the user name, the branch name or
            // the role name.
            foreach (string searchName in new[] { "employee", "Downtown", "Employees" })
                Assert.That(Site.Rows(Search(employee, searchName)), Has.Some.EqualTo("employee|employee@shop.example||Downtown|"));
            Assert.That(Site.Rows(Search(employee, "Riverside")), Has.None.StartWith("employee|"));
        }

        [Test]
        public void AdminMovesAnEmployeeAndMakesThemAnAdmin()
        {
            var admin = Site.SignedIn("admin", "Admin123");
            // An s plus ten hex digits gives a fresh user name on each run.
            string name = "s" + Guid.NewGuid().ToString("N").Substring(0, 10);
            StringAssert.Contains("Created", admin.Post("/Account/Register", "UserName", name, "Email", name + "@shop.example", "PhoneNumber", "555",
                "Password", "Staff123", "UserType", "Employees", "BranchId", "1"));
            Assert.AreEqual("/ApplicationUsers", admin.Path);
            string id = Id(Search(admin, name), name);
            var form = Site.Fields(admin.Get("/ApplicationUsers/Edit/" + id));
            // Another user's edit page is opened between reading and posting the form, so the post
            // must still change the user whose id is in its URL.
            admin.Get("/ApplicationUsers/Edit/" + Id(Search(admin, "employee"), "employee"));
            StringAssert.Contains("Edited", admin.Post("/ApplicationUsers/Edit/" + id, form.Concat(new[] { "BranchId", "2", "UserType", "Admins" }).ToArray()));
            // BranchId 2 must show as Riverside, while email and phone keep their registered
            // values.
            Assert.That(Site.Rows(Search(admin, name)), Has.Some.StartWith(name + "|" + name + "@shop.example|555|Riverside|"));

            var promoted = Site.SignedIn(name, "Staff123");
            promoted.Get("/ApplicationUsers/Edit/" + id);
            // Staying on the edit URL, rather than landing on the login page, shows the new Admins
            // role took effect.
            Assert.AreEqual("/ApplicationUsers/Edit/" + id, promoted.Path);
        }

        [Test]
        public void OnlyAdminsEditAndDeleteUsers()
        {
            string name;
            Site.NewCustomer(out name);
            var admin = Site.SignedIn("admin", "Admin123");
            string id = Id(Search(admin, name), name);
            var employee = Site.SignedIn("employee", "Employee123");
            // The token comes from the invoice create page and is sent with each forbidden post
            // below.
            var token = Site.Token(employee.Get("/Invoices/Create"));
            employee.Get("/ApplicationUsers/Edit/" + id);
            Assert.AreEqual("/Account/Login", employee.Path);
            foreach (string action in new[] { "Edit", "Delete" })
            {
                employee.Post("/ApplicationUsers/" + action + "/" + id, token.Concat(new[] { "Id", id, "UserName", name, "UserType", "Admins" }).ToArray());
                Assert.AreEqual("/Account/Login", employee.Path);
            }
            admin.Get("/ApplicationUsers/Delete/" + id);
            // Opening the delete page by itself must leave the user in place.
            Assert.That(Site.Rows(Search(admin, name)), Has.Count.EqualTo(1));
            StringAssert.Contains("Deleted", admin.Post("/ApplicationUsers/Delete/" + id, Site.Token(Search(admin, name))));
            Assert.That(Site.Rows(Search(admin, name)), Is.Empty);
        }
    }
}
