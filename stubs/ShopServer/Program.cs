// Stand-in for the shop's accounting server, which cannot be had here: every URL that the app's
// WebServices builds under /api/shopping, answered from shop.json beside this file as the app's
// callers expect (JSON, or the plain words EMPTY, Exist, Saved, INVALID). It also stands in for the
// Firebase Realtime Database read of "Domain" (GET /Domain.json, whatever ?ns=), giving its own address
// as the shop activity's server. State (stock, users, notifications, invoices) lives in memory from
// the start of the process. Start: dotnet ShopServer.dll --urls http://127.0.0.1:PORT (0 picks one).
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var shop = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "shop.json")))!.AsObject();
var gate = new object();
var invoices = new List<JsonArray>();

JsonArray List(string name) => shop[name]!.AsArray();
string Text(JsonNode node, string name) => node[name]?.ToString();
IResult Json(IEnumerable<JsonNode> nodes) => Results.Text(new JsonArray(nodes.Select(n => n.DeepClone()).ToArray()).ToJsonString(), "application/json");
IResult Words(string words) => Results.Text(words, "text/plain");
double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

// A product as the app reads it: its units, their prices and the stock left.
JsonNode Product(JsonNode item)
{
    var product = item.DeepClone().AsObject();
    var details = item["Details"]!.AsArray();
    product["OverallUnits"] = string.Join(" / ", details.Select(d => Text(d!, "UnitType") + " (" + Text(d!, "Old_Quantity") + ")"));
    product["OverallPrices"] = string.Join(" / ", details.Select(d => Text(d!, "UnitType") + ": " + Text(d!, "Price") + " دينار"));
    product["AvailableQuantity"] = item["Stock"]!.ToString();
    product.Remove("Stock");
    product.Remove("Group_No");
    return product;
}

// Products of a group, 10 a page from the given index.
IResult Page(IEnumerable<JsonNode> items, int index)
{
    var page = items.Skip(index).Take(10).Select(Product).ToList();
    return page.Count == 0 ? Words("EMPTY") : Json(page);
}

IEnumerable<JsonNode> GroupItems(string group) => List("products").Where(p => Text(p!, "Group_No") == group)!;

app.MapGet("/Domain.json", (HttpRequest request) =>
{
    var activity = shop["activity"]!;
    var domain = new JsonObject
    {
        ["-Domain1"] = new JsonObject { ["ID"] = Text(activity, "ID"), ["Url"] = request.Scheme + "://" + request.Host }
    };
    return Results.Text(domain.ToJsonString(), "application/json");
});

var api = app.MapGroup("/api/shopping");

api.MapGet("/productsgroups/GetGroups/{count:int}", (int count) =>
{
    lock (gate)
    {
        var groups = List("groups").Take(count > 0 ? count : int.MaxValue).ToList();
        return groups.Count == 0 ? Words("EMPTY") : Json(groups!);
    }
});

api.MapGet("/productsgroups/GetGroupProducts/{group}/{index:int}", (string group, int index) =>
{
    lock (gate)
        return Page(GroupItems(group), index);
});

api.MapGet("/productsgroups/GetGroupProductsByName/{group}/{keyword}/{index:int}", (string group, string keyword, int index) =>
{
    lock (gate)
        return Page(GroupItems(group).Where(p => Text(p, "Name")!.Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase)), index);
});

api.MapGet("/commercial/GetCommercials", () =>
{
    lock (gate)
        return List("commercials").Count == 0 ? Words("EMPTY") : Json(List("commercials")!);
});

api.MapGet("/support/GetSupportPhones", () =>
{
    lock (gate)
        return List("support").Count == 0 ? Words("EMPTY") : Json(List("support")!);
});

api.MapPost("/user/LoginUser", (JsonObject login) =>
{
    lock (gate)
    {
        var user = List("users").FirstOrDefault(u => Text(u!, "Username") == Text(login, "Username") && Text(u!, "Password") == Text(login, "Password"));
        return user == null ? Words("EMPTY") : Results.Text(user.ToJsonString(), "application/json");
    }
});

api.MapPost("/user/RegisterUser", (JsonObject user) =>
{
    lock (gate)
    {
        var users = List("users");
        if (users.Any(u => string.Equals(Text(u!, "Username"), Text(user, "Username"), StringComparison.OrdinalIgnoreCase)))
            return Words("Exist");
        user["ID"] = (users.Select(u => int.Parse(Text(u!, "ID")!)).DefaultIfEmpty(0).Max() + 1).ToString();
        user.Remove("Msg");
        users.Add(user);
        return Results.Text(user.ToJsonString(), "application/json");
    }
});

api.MapGet("/user/GetNotifications/{id?}", (string id) =>
{
    lock (gate)
    {
        var mine = List("notifications").Where(n => id != null && Text(n!, "User_ID") == id).ToList();
        return mine.Count == 0 ? Words("EMPTY") : Json(mine!);
    }
});

api.MapPost("/user/DeleteNotifications/{id}", (string id) =>
{
    lock (gate)
    {
        var notifications = List("notifications");
        foreach (var n in notifications.Where(n => Text(n!, "User_ID") == id).ToList())
            notifications.Remove(n);
        return Words("Deleted");
    }
});

// An invoice is taken whole or not at all: each line's quantity (in the item's smallest unit) must
// be in stock; then the stock is lowered and the invoice printed.
api.MapPost("/invoice/InsertInvoice", (JsonArray lines) =>
{
    lock (gate)
    {
        if (lines.Count == 0)
            return Words("EMPTY");
        var taken = lines.GroupBy(l => Text(l!, "Item_No")).Select(g => (item: List("products").FirstOrDefault(p => Text(p!, "Item_No") == g.Key),
            quantity: g.Sum(l => Number(Text(l!, "QuantitySold")!)))).ToList();
        if (taken.Any(t => t.item == null || t.quantity <= 0 || t.quantity > t.item["Stock"]!.GetValue<double>()))
            return Words("INVALID");
        foreach (var (item, quantity) in taken)
            item!["Stock"] = item["Stock"]!.GetValue<double>() - quantity;
        invoices.Add(lines);
        Console.WriteLine("Invoice " + invoices.Count + " from " + Text(lines[0]!, "DeviceID")!.Replace("\n", "/") + " on " + Text(lines[0]!, "DeviceName") + " at " + Text(lines[0]!, "Time"));
        foreach (var line in lines)
            Console.WriteLine("  " + Text(List("products").First(p => Text(p!, "Item_No") == Text(line!, "Item_No"))!, "Name") + " x " + Text(line!, "QuantitySold"));
        return Words("Saved");
    }
});

app.Lifetime.ApplicationStarted.Register(() =>
{
    var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses;
    Console.WriteLine("ShopServer listening on " + string.Join(" ", addresses));
});

app.Run();
