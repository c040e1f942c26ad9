using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanroLin.Model;
using Xunit;

namespace LanroLin.Tests
{
    /// <summary>
    /// The rules the jobs rest on, as WebServices reads the stand-in server's answers.
    /// </summary>
    public class ShopServerTests : IDisposable
    {
        readonly ShopServer server = new ShopServer();
        readonly WebServices services;

        public ShopServerTests()
        {
            services = new WebServices(server.Address);
        }

        public void Dispose() => server.Dispose();

        [Fact]
        public async Task GroupProductsComeTenAPageFromTheIndexThenEmpty()
        {
            var first = await services.GetGroupProducts("1", 0);
            var last = await services.GetGroupProducts("1", 20);
            var after = await services.GetGroupProducts("1", 25);
            var emptyGroup = await services.GetGroupProducts("3", 0);

            Assert.Equal(10, first.Count);
            Assert.Equal("أرز بسمتي", first[0].Name);
            Assert.All(first, p => Assert.Null(p.Msg));
            Assert.Equal(2, first[0].Details.Count);
            Assert.Equal(5, last.Count);
            Assert.Equal("صلصة طماطم", last[4].Name);
            Assert.Equal("EMPTY", after.Single().Msg);
            Assert.Equal("EMPTY", emptyGroup.Single().Msg);
        }

        [Fact]
        public async Task ProductsAreFoundByNameWithinTheirGroup()
        {
            var oils = await services.GetGroupProductsByName("1", "زيت", 0);
            var otherGroup = await services.GetGroupProductsByName("2", "زيت", 0);

            Assert.Equal(new[] { "زيت زيتون", "زيت ذرة" }, oils.Select(p => p.Name));
            Assert.Equal("EMPTY", otherGroup.Single().Msg);
        }

        [Fact]
        public async Task LoginNeedsTheRightPasswordAndRegisteringTakesOnlyNewNames()
        {
            var wrong = await services.Login("ali", "4321");
            var taken = await services.RegisterUser(new User { Username = "ali", Password = "x", Email = "e", Phone = "091", Organization = "o" });
            var registered = await services.RegisterUser(new User { Username = "sara", Password = "5678", Email = "s@example.com", Phone = "0922222222", Organization = "محل" });
            var login = await services.Login("sara", "5678");

            Assert.Equal("EMPTY", wrong.Msg);
            Assert.Equal("Exist", taken);
            Assert.Contains("\"Username\":\"sara\"", registered);
            Assert.Null(login.Msg);
            Assert.Equal("0922222222", login.Phone);
            Assert.NotEqual("1", login.ID);
        }

        static Invoice Line(string item, string quantity) =>
            new Invoice { DeviceID = "ali 091 \n /", DeviceName = "test", Item_No = item, QuantitySold = quantity, Time = "01/01/2026 10:00:00" };

        [Fact]
        public async Task AnInvoiceOverTheStockIsInvalidAndASavedOneIsTakenOffTheStock()
        {
            var tooMuch = await services.SendInvoice(new List<Invoice> { Line("101", "12"), Line("102", "121") });
            var saved = await services.SendInvoice(new List<Invoice> { Line("101", "100") });
            var rest = await services.SendInvoice(new List<Invoice> { Line("101", "21") });
            var empty = await services.SendInvoice(new List<Invoice>());

            Assert.Equal("INVALID", tooMuch);
            Assert.Equal("Saved", saved);
            Assert.Equal("INVALID", rest);
            Assert.Equal("EMPTY", empty);
            Assert.Equal("20", (await services.GetGroupProducts("1", 0))[0].AvailableQuantity);
            Assert.Contains("Invoice 1 from ali 091 / /", server.Output);
        }

        [Fact]
        public async Task NotificationsAreTheUsersUntilDeleted()
        {
            var mine = await services.GetNotifications("1");
            var guest = await services.GetNotifications(null);
            await services.DeleteNotifications("1");
            var afterDelete = await services.GetNotifications("1");

            Assert.Equal(2, mine.Count);
            Assert.Equal("EMPTY", guest.Single().Msg);
            Assert.Equal("EMPTY", afterDelete.Single().Msg);
        }
    }
}
