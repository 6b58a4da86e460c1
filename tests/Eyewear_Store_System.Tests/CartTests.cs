using System.Linq;
using NUnit.Framework;

namespace Eyewear_Store_System.Tests
{
    public class CartTests
    {
        private static void Add(Site customer, int itemId, string quantity, string branchId)
        {
            customer.Get("/Items/Details/" + itemId);
            customer.Post("/Cart/Add", "Quantity", quantity, "BranchId", branchId);
        }

        [Test]
        public void ChangeRemoveAndReplaceLines()
        {
            string name;
            var customer = Site.NewCustomer(out name);
            Add(customer, 1, "1", "1");
            Add(customer, 3, "2", "2");
            StringAssert.Contains("this line: 120$", customer.Get("/Cart/Edit?ItemId=1"));
            customer.Post("/Cart/Edit?ItemId=1", "ItemId", "1", "Quantity", "3", "BranchId", "2");
            var page = customer.Get("/Cart/Delete?ItemId=3");
            StringAssert.Contains("Deleted", page);
            CollectionAssert.AreEqual(new[] { "1|3|2|360$|Edit Delete" }, Site.Rows(page));

            Add(customer, 1, "1", "1");
            CollectionAssert.AreEqual(new[] { "1|1|1|120$|Edit Delete" }, Site.Rows(customer.Get("/Cart/MyCart")));
            StringAssert.Contains("My cart (1)", customer.Get("/"));
        }

        [Test]
        public void SavedCartComesBackAfterSigningInAgain()
        {
            string name;
            var customer = Site.NewCustomer(out name);
            Add(customer, 2, "1", "1");
            Add(customer, 4, "2", "1");
            StringAssert.Contains("Saved", customer.Get("/Cart/Save"));
            customer.Get("/Account/LogOff");
            StringAssert.Contains("My cart (0)", customer.Get("/"));
            customer.Post("/Account/Login", "UserName", name, "Password", "Secret123");
            StringAssert.Contains("My cart (2)", customer.Get("/"));
            CollectionAssert.AreEquivalent(new[] { "2|1|1|95$|Edit Delete", "4|2|1|160$|Edit Delete" }, Site.Rows(customer.Get("/Cart/MyCart")));
        }

        [Test]
        public void PayForTheCart()
        {
            string name;
            var customer = Site.NewCustomer(out name);
            customer.Get("/Cart/BuyCart");
            Assert.AreEqual("/Cart/MyCart", customer.Path);
            Add(customer, 1, "1", "1");
            Add(customer, 5, "2", "2");
            var page = customer.Get("/Cart/BuyCart");
            StringAssert.Contains("Pay for 2 items", page);
            StringAssert.Contains("Pay 180$", page);
            StringAssert.Contains("order is placed", customer.Get("/Cart/Pay"));
            StringAssert.Contains("To: " + name + "@mail.example", Site.MailLog);
            customer.Get("/Cart/Pay");
            Assert.AreEqual("/Cart/MyCart", customer.Path);
            StringAssert.Contains("Your cart is empty.", customer.Get("/Cart/MyCart"));
            var orders = Site.Rows(customer.Get("/Orders/GetOrdersByUser"));
            Assert.That(orders.Select(row => row.Substring(row.IndexOf('|', row.IndexOf('|') + 1))),
                Is.EquivalentTo(new[] { "|EG-101|1|120$|Downtown|Paid", "|CL-505|2|60$|Riverside|Paid" }));
        }
    }
}
