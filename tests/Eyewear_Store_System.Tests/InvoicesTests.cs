using System;
using System.Linq;
using NUnit.Framework;

namespace Eyewear_Store_System.Tests
{
    public class InvoicesTests
    {
        private static string Invoice(string client, int branchId)
        {
            return "{client:{name:'" + client + "',phone:'5550101'},branch:{id:" + branchId + "},insurance:{id:2,discount:10},total:387,"
                + "rightEye:{sphere:-1.25,cylinder:-0.5,axis:90,addition:1},leftEye:{sphere:-2,cylinder:0,axis:0,addition:1.5},"
                + "items:[{id:1,quantity:1},{id:3,quantity:2}]}";
        }

        private static string Create(Site staff, string client, int branchId)
        {
            string invoice = Invoice(client, branchId);
            staff.Post("/Invoices/Create", Site.Token(staff.Get("/Invoices/Create")).Concat(new[] { "invoicejs", invoice }).ToArray());
            Assert.AreEqual(System.Net.HttpStatusCode.OK, staff.Status);
            return invoice;
        }

        private static System.Collections.Generic.List<string> Search(Site staff, string client)
        {
            return Site.Rows(staff.Post("/Invoices/Search", "InvoiceId", "", "ClientName", client, "ClientPhoneNumber", "",
                "FromDate", "", "ToDate", "", "BranchId", "", "InsuranceId", ""));
        }

        [Test]
        public void EmployeeCreatesFindsAndReadsAnInvoice()
        {
            var employee = Site.SignedIn("employee", "Employee123");
            StringAssert.Contains("<option value=\"2\">Health Plus</option>", employee.Get("/Invoices/Create"));
            string client = "Client " + Guid.NewGuid().ToString("N");
            Create(employee, client, 2);
            var row = Search(employee, client).Single();
            StringAssert.Contains("|" + client + "|5550101|Downtown|Health Plus|", row);
            string details = employee.Get("/Invoices/GetInvoiceDetailsById/" + row.Split('|')[0]);
            StringAssert.Contains("\"Sphere\":-1.25,\"Cylinder\":-0.5,\"Axis\":90.0,\"Addition\":1.0,\"IsRightEye\":true", details);
            StringAssert.Contains("\"Sphere\":-2.0,\"Cylinder\":0.0,\"Axis\":0.0,\"Addition\":1.5,\"IsRightEye\":false", details);
            StringAssert.IsMatch("\"ModelNumber\":\"EG-101\"[^}]*\"Quantity\":1,", details);
            StringAssert.IsMatch("\"ModelNumber\":\"SG-303\"[^}]*\"Quantity\":2,", details);
        }

        [Test]
        public void GetItemByModel()
        {
            var employee = Site.SignedIn("employee", "Employee123");
            StringAssert.Contains("\"ModelNumber\":\"SG-303\",\"BrandName\":\"Solaris\",\"Price\":150.0,\"Id\":3", employee.Post("/Invoices/GetItemByModel", "model", "SG-303"));
            Assert.AreEqual("null", employee.Post("/Invoices/GetItemByModel", "model", "ZZ-999"));
            StringAssert.Contains("\"ModelNumber\":\"EG-", employee.Post("/Invoices/GetItemByModel", "model", "EG-"));
        }

        [Test]
        public void OtherBranchesAreHiddenFromEmployeesAndAdminsDelete()
        {
            var admin = Site.SignedIn("admin", "Admin123");
            string client = "Client " + Guid.NewGuid().ToString("N"), name;
            Site.NewCustomer(out name).Post("/Invoices/Create", "invoicejs", Invoice(client, 2));
            Create(admin, client, 2);
            Assert.That(Search(Site.SignedIn("employee", "Employee123"), client), Is.Empty);
            var row = Search(admin, client).Single();
            StringAssert.Contains("|Riverside|", row);
            admin.Get("/Invoices/Delete/" + row.Split('|')[0]);
            Assert.That(Search(admin, client), Has.Count.EqualTo(1));
            StringAssert.Contains("Deleted", admin.Post("/Invoices/Delete/" + row.Split('|')[0], Site.Token(admin.Get("/Invoices/Create"))));
            Assert.That(Search(admin, client), Is.Empty);
        }
    }
}
