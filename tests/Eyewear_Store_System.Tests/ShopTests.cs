using System;
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace Eyewear_Store_System.Tests
{
    public class ShopTests
    {
        [Test]
        public void CustomerBuysNowAndPays()
        {
            string name;
            var customer = Site.NewCustomer(out name);
            customer.Get("/Home/Buy");
            Assert.AreEqual("/", customer.Path);
            customer.Get("/Items/Details/2");
            Assert.AreEqual("/Home/Buy", customer.Path);
            StringAssert.Contains("Not enough in stock", customer.Post("/Home/Buy", "Quantity", "1000", "BranchId", "2"));
            customer.Get("/Home/Pay");
            Assert.AreEqual("/", customer.Path);
            StringAssert.Contains("Pay190$", customer.Post("/Home/Buy", "Quantity", "2", "BranchId", "2"));
            StringAssert.Contains("order is placed", customer.Get("/Home/Pay"));
            customer.Get("/Home/Pay");
            var number = Regex.Match(Site.MailLog, "To: " + name + "@mail.example[\\s\\S]*?Your order number is: (\\d+)").Groups[1].Value;
            StringAssert.IsMatch("^" + number + @"\|.*\|EG-202\|2\|190\$\|Riverside\|Paid$", Site.Rows(customer.Get("/Orders/GetOrdersByUser")).Single());
        }

        [Test]
        public void BuyNeedsSignIn()
        {
            var visitor = new Site();
            visitor.Get("/Items/Details/2");
            visitor.Post("/Home/Buy", "Quantity", "1", "BranchId", "1");
            Assert.AreEqual("/Account/Login", visitor.Path);
        }

        [Test]
        public void ContactSendsCompleteMessagesOnly()
        {
            string subject = "Frames " + Guid.NewGuid();
            StringAssert.Contains("has been sent", new Site().Post("/Home/Contact", "Name", "Ann", "Email", "ann@mail.example", "Subject", subject, "Message", "Hello"));
            StringAssert.Contains("Subject : " + subject, Site.MailLog);

            subject = "Lenses " + Guid.NewGuid();
            StringAssert.Contains("The Name field is required.", new Site().Post("/Home/Contact", "Name", "", "Email", "ann@mail.example", "Subject", subject, "Message", "Hello"));
            StringAssert.DoesNotContain(subject, Site.MailLog);
        }
    }
}
