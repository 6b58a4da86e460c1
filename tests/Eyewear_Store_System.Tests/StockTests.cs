using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Eyewear_Store_System.Controllers;
using Eyewear_Store_System.Models;
using NUnit.Framework;
using WebApplication1.Controllers;
using WebApplication1.Models;

namespace Eyewear_Store_System.Tests
{
    // The stock shows on no page: these run the controllers in this process, on a database of its own
    public class StockTests
    {
        private class FakeSession : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public override object this[string name] { get { object v; values.TryGetValue(name, out v); return v; } set { values[name] = value; } }
        }

        private class FakeContext : HttpContextBase
        {
            private readonly HttpSessionStateBase session = new FakeSession();
            public override HttpSessionStateBase Session { get { return session; } }
            public override IPrincipal User { get; set; }
        }

        private static string userId;

        private static T Signedin<T>(T controller) where T : Controller
        {
            var context = new FakeContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId) }, "test")) };
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            controller.ViewEngineCollection = new ViewEngineCollection();
            return controller;
        }

        private static int Stock(int itemId, int branchId)
        {
            return new ApplicationDbContext().Quantities.Single(a => a.ItemId == itemId && a.BranchId == branchId).ItemQuantity;
        }

        private static Order NewOrder(int itemId, int branchId, int quantity, string status)
        {
            return new Order { ItemId = itemId, BranchId = branchId, Quantity = quantity, UserId = userId, Date = System.DateTime.Now, Status = status };
        }

        [OneTimeSetUp]
        public void Seed()
        {
            Database.SetInitializer(new ApplicationDbInitializer());
            userId = new ApplicationDbContext().Users.Single(a => a.UserName == "admin").Id;
        }

        [Test]
        public void BuyNowLowersTheStockOfThatBranch()
        {
            int stock = Stock(2, 2), other = Stock(2, 1);
            var home = Signedin(new HomeController());
            home.Session["Order"] = NewOrder(2, 2, 2, Order.AllStatus[2]);
            home.Pay();
            Assert.AreEqual(stock - 2, Stock(2, 2));
            Assert.AreEqual(other, Stock(2, 1));
        }

        [Test]
        public void PayingForTheCartLowersTheStock()
        {
            int first = Stock(1, 1), second = Stock(5, 2);
            var cart = Signedin(new CartController());
            cart.Session["cart"] = new List<Order> { NewOrder(1, 1, 1, Order.AllStatus[1]), NewOrder(5, 2, 3, Order.AllStatus[1]) };
            cart.Pay();
            Assert.AreEqual(first - 1, Stock(1, 1));
            Assert.AreEqual(second - 3, Stock(5, 2));
        }
    }
}
