/*
 * Talks to the shop server over HTTP and refreshes the server address from Firebase databases.
 * Every shop-server request builds its URL from the static SERVER_ADDRESS, replacing its '*' with
 * a fixed host part, and exchanges JSON through Newtonsoft. The reply text is checked for known
 * markers in a fixed order: the Arabic notice, pages for a missing controller, EMPTY, Error: and,
 * in one method, INVALID. A match becomes a single item or string holding the status. Otherwise a
 * success reply is parsed or returned, and anything else is returned raw. UpdateActivities
 * rewrites SERVER_ADDRESS and saves the activity list to a file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanroLin.Model;
using Firebase.Database;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Acr.UserDialogs;
using Application = Xamarin.Forms.Application;

namespace LanroLin
{
    public class WebServices
    {
        // IP AND PORT ADDRESS TO SERVER
        public static string SERVER_ADDRESS = "https://shop-server.*.example";
        /// <summary>
        /// Receives the failing activity's index and exception message when UpdateActivities stops
        /// early.
        /// </summary>
        private string errormsg = "";
        /// <summary>
        /// File name under which SerializeList stores the activity list.
        /// </summary>
        const string activities = "activities.txt";
        public WebServices()
        {
        }
        /// <summary>
        /// SERVER_ADDRESS is static, so this changes the address for every instance and every later
        /// request.
        /// </summary>
        public WebServices(string ip)
        {
            SERVER_ADDRESS = ip;
        }

        /// <summary>
        /// For each saved activity, it connects to that activity's Firebase database and finds the
        /// Domain entry with the same ID. It stores that entry's Url as the activity's _IP and as
        /// SERVER_ADDRESS, so after the loop the address is the last activity's. It returns false
        /// for an empty list or at the first failure, and true when all succeed. The list is
        /// written to file in both of those cases.
        /// </summary>
        public async Task<bool> UpdateActivities()
        {
            if (App.activityList.Count > 0)
            {
                // The using block closes the loading dialog on every exit, including the early
                // return from the catch.
                using (var progress = UserDialogs.Instance.Loading("جار تحديث الأنشطة...", null, null, true, MaskType.Clear))
                {
                    await Task.Delay(100);

                    for (int i = 0; i < App.activityList.Count; i++)
                    {
                        try
                        {
                            // The URL is lower-cased, so the checks below match regardless of the
                            // case in which it was stored.
                            var url = App.activityList[i].Url.ToLower();

                            FirebaseClient firebase;
                            if (url.Contains("https://") && url.Contains(".firebaseio.com")) firebase = new FirebaseClient(url);
                            else firebase = new FirebaseClient("https://" + url + ".firebaseio.com");

                            // Reads every child under Domain and keeps the first whose ID matches.
                            // If none matches, item is null, and the next line throws into the
                            // catch.
                            var item = (await firebase.Child("Domain").OnceAsync<ActivityPlace>()).Where(a => a.Object.ID == App.activityList[i].ID).FirstOrDefault();

                            App.activityList[i]._IP = item.Object.Url;
                            SERVER_ADDRESS = App.activityList[i]._IP;
                        }
                        catch (Exception e)
                        {
                            // Saving before the early return keeps the _IP values already updated
                            // for earlier activities.
                            errormsg = " النشاط رقم " + i + "\n" + e.Message;
                            SerializeList(App.activityList);
                            return false;
                        }
                    }
                }
                SerializeList(App.activityList);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Posts with no body to delete the notifications for this id. The reply is read but not
        /// inspected, and any exception ends the call without a result, so callers get no success
        /// or failure signal.
        /// </summary>
        public async Task DeleteNotifications(string id)
        {
            try
            {
                var url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/user/DeleteNotifications/" + id;
                var client = new HttpClient();
                // A request that runs past 30 seconds throws and ends in the catch.
                client.Timeout = TimeSpan.FromSeconds(30);
                HttpResponseMessage response = await client.PostAsync(new Uri(url), null);
                var result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Searches one group's products by keyword, one page at a time, with index as the last
        /// path segment. Before the request it places a new CancellationTokenSource in
        /// GroupProductsPage.SearchCts.
        /// </summary>
        public async Task<ObservableCollection<Product>> GetGroupProductsByName(string group_No, string keyword, int index)
        {
            GroupProductsPage.SearchCts = new CancellationTokenSource();
            try
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();
                // The keyword is escaped so that spaces, slashes and Arabic text stay inside a
                // single path segment.
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/productsgroups/GetGroupProductsByName/" + group_No + "/" + Uri.EscapeDataString(keyword) +
                           "/" + index;

                var httpClient = new HttpClient();
                // There is no timeout, so the call waits until the server answers or the
                // connection fails.
                httpClient.Timeout = Timeout.InfiniteTimeSpan;
                HttpResponseMessage response = await httpClient.GetAsync(new Uri(url));
                string responsemsg = await response.Content.ReadAsStringAsync();

                // The checks run in order and the first match wins. For example, a reply
                // containing both EMPTY and Error: is reported as EMPTY.
                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    products.Add(new Product(responsemsg));
                    return products;
                }
                else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    // These texts come from server pages for an unknown controller or a removed
                    // resource, and are reported as the UPDATE marker.
                    responsemsg = "UPDATE";
                    products.Add(new Product(responsemsg));
                    return products;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    products.Add(new Product(responsemsg));
                    return products;
                }
                // Error: replies keep the whole server text, not a fixed marker.
                if (responsemsg.Contains("Error:"))
                {
                    products.Add(new Product(responsemsg));
                    return products;
                }

                else if (response.IsSuccessStatusCode)
                {
                    // The body is parsed as a JSON array of products. If parsing fails, the
                    // exception is caught and the method returns null.
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(responsemsg);
                    return products;
                }else
                {
                    // A failure status whose body matched no marker comes back as a single item
                    // built from the raw body.
                    products.Add(new Product(responsemsg));
                    return products;
                }             
            }
            catch (Exception ex)
            {
                // Callers must therefore check for null before reading Count or indexing.
                return null;
            }
        }

        /// <summary>
        /// Fetches one page of a group's products with the same reply handling as the keyword
        /// search. It puts a new source in GroupProductsPage.RangeCts before the request; the view
        /// models pass index 0.
        /// </summary>
        public async Task<ObservableCollection<Product>> GetGroupProducts(string group_No, int index)
        {
            GroupProductsPage.RangeCts = new CancellationTokenSource();
            try
            {
                ObservableCollection<Product> products = new ObservableCollection<Product>();
                // For example, group 12 with index 0 ends in /GetGroupProducts/12/0.
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/productsgroups/GetGroupProducts/" + group_No + "/" + index;

                var httpClient = new HttpClient();
                // No timeout, as in the search.
                httpClient.Timeout = Timeout.InfiniteTimeSpan;
                HttpResponseMessage response = await httpClient.GetAsync(new Uri(url));
                string responsemsg = await response.Content.ReadAsStringAsync();

                // Same marker order as the search; the first text found decides the result.
                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    products.Add(new Product(responsemsg));
                    return products;
                }
                else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    products.Add(new Product(responsemsg));
                    return products;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    products.Add(new Product(responsemsg));
                    return products;
                }
                if (responsemsg.Contains("Error:"))
                {
                    products.Add(new Product(responsemsg));
                    return products;
                }
                else if (response.IsSuccessStatusCode)
                {
                    // The whole collection is replaced by the parsed one, so the empty collection
                    // created above is discarded.
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(responsemsg);
                    return products;
                }
                else
                {
                    products.Add(new Product(responsemsg));
                    return products;
                }
            }
            catch (Exception ex)
            {
                // Any network, timeout or parse exception gives null rather than a status item.
                return null;
            }
        }

        /// <summary>
        /// Posts all invoice lines as one JSON array and returns the reply as text. Along with the
        /// shared markers it maps INVALID; there is no Error: check, so such a reply is returned
        /// unchanged. null means the request or serialization threw.
        /// </summary>
        public async Task<string> SendInvoice(List<Invoice> invoices)
        {
            try
            {
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/invoice/InsertInvoice";
                var client = new HttpClient();
                var json = JsonConvert.SerializeObject(invoices);
                client.Timeout = TimeSpan.FromSeconds(30);
                // The body is sent as UTF-8 JSON, matching the JSON the server returns.
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(new Uri(url), content);
                string responsemsg = await response.Content.ReadAsStringAsync();

                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    return responsemsg;
                }
                else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    return responsemsg;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    return responsemsg;
                }
                // INVALID is tested after EMPTY, so a reply containing both returns EMPTY.
                if (responsemsg.Contains("INVALID"))
                {
                    responsemsg = "INVALID";
                    return responsemsg;
                }
                if (response.IsSuccessStatusCode)
                {
                    // On any other reply, success or not, the raw body is returned, and the caller
                    // reads it as the server's answer.
                    return responsemsg;
                }
                else return responsemsg;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the user as JSON and returns the reply text. It checks neither Error: nor INVALID,
        /// so those replies are returned as the server sent them; null means an exception.
        /// </summary>
        public async Task<string> RegisterUser(User user)
        {
            try
            {
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/user/RegisterUser";
                var client = new HttpClient();
                var json = JsonConvert.SerializeObject(user);
                client.Timeout = TimeSpan.FromSeconds(30);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(new Uri(url), content);
                string responsemsg = await response.Content.ReadAsStringAsync();

                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    return responsemsg;
                }
                else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    return responsemsg;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    return responsemsg;
                }
                if (response.IsSuccessStatusCode)
                {
                    return responsemsg;
                }
                else return responsemsg;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps the credentials in a User object and posts it as JSON. On success the reply is
        /// parsed into the returned User. Marker and failure replies return a User built from the
        /// status text, and any exception returns null.
        /// </summary>
        public async Task<User> Login(string username, string password)
        {
            try
            {
                User user = new User();
                user.Username = username;
                user.Password = password;

                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/user/LoginUser";
                var client = new HttpClient();
                var json = JsonConvert.SerializeObject(user);
                client.Timeout = TimeSpan.FromSeconds(30);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(new Uri(url), content);
                string responsemsg = await response.Content.ReadAsStringAsync();

                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    user = new User(responsemsg);
                    return user;
                }
                else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    user = new User(responsemsg);
                    return user;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    user = new User(responsemsg);
                    return user;
                }
                if (responsemsg.Contains("Error:"))
                {
                    user = new User(responsemsg);
                    return user;
                }
                if (response.IsSuccessStatusCode)
                {
                    // A success reply whose body starts with one of the markers never reaches this
                    // line, because those checks run first.
                    user = JsonConvert.DeserializeObject<User>(responsemsg);
                    return user;
                }else
                {
                    user = new User(responsemsg);
                    return user;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches a user's notifications with a 30-second limit. A status reply comes back as one
        /// Notification whose Msg holds it; for example, an EMPTY reply gives a single item with
        /// Msg "EMPTY".
        /// </summary>
        public async Task<ObservableCollection<Notification>> GetNotifications(string id)
        {
            try
            {
                ObservableCollection<Notification> notifications = new ObservableCollection<Notification>();
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/user/GetNotifications/" + id;
                var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(30);
                HttpResponseMessage response = await httpClient.GetAsync(new Uri(url));
                string responsemsg = await response.Content.ReadAsStringAsync();

                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    notifications.Add(new Notification(responsemsg));
                    return notifications;
                }
                else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    notifications.Add(new Notification(responsemsg));
                    return notifications;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    notifications.Add(new Notification(responsemsg));
                    return notifications;
                }
                if (responsemsg.Contains("Error:"))
                {
                    notifications.Add(new Notification(responsemsg));
                    return notifications;
                }

                else if (response.IsSuccessStatusCode)
                {
                    // A success body is parsed into the full notification list, replacing the
                    // empty one.
                    notifications = JsonConvert.DeserializeObject<ObservableCollection<Notification>>(responsemsg);
                    return notifications;
                }else
                {
                    notifications.Add(new Notification(responsemsg));
                    return notifications;
                }
            }
            catch (Exception ex)
            {
                // Timeouts and parse errors both end here with null.
                return null;
            }
        }

        /// <summary>
        /// Fetches the support phone list with a 30-second limit, using the same marker order as
        /// the other list calls.
        /// </summary>
        public async Task<List<Support>> GetSupportPhones()
        {
            try
            {
                List<Support> supportList = new List<Support>();
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/support/GetSupportPhones";
                var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(30);
                HttpResponseMessage response = await httpClient.GetAsync(new Uri(url));
                string responsemsg = await response.Content.ReadAsStringAsync();

                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    supportList.Add(new Support(responsemsg));
                    return supportList;
                }
                else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    supportList.Add(new Support(responsemsg));
                    return supportList;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    supportList.Add(new Support(responsemsg));
                    return supportList;
                }
                if (responsemsg.Contains("Error:"))
                {
                    supportList.Add(new Support(responsemsg));
                    return supportList;
                }

                else if (response.IsSuccessStatusCode)
                {
                    // The parsed list replaces the one created above; a JSON null body leaves
                    // supportList null.
                    supportList = JsonConvert.DeserializeObject<List<Support>>(responsemsg);
                    return supportList;
                }else
                {
                    supportList.Add(new Support(responsemsg));
                    return supportList;
                }
                
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches all commercials with no timeout. A status reply becomes one Commercial whose Msg
        /// holds it and whose Image is null, so its MyImageSource falls back to heartbeat.png.
        /// </summary>
        public async Task<List<Commercial>> GetCommercials()
        {            
            try
            {
                List<Commercial> commercials = new List<Commercial>();
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/commercial/GetCommercials";
                var httpClient = new HttpClient();
                httpClient.Timeout = Timeout.InfiniteTimeSpan;
                HttpResponseMessage response = await httpClient.GetAsync(new Uri(url));
                string responsemsg = await response.Content.ReadAsStringAsync();

                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    commercials.Add(new Commercial(responsemsg));
                    return commercials;
                }
                else
                if(responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    commercials.Add(new Commercial(responsemsg));
                    return commercials;
                }
                if(responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    commercials.Add(new Commercial(responsemsg));
                    return commercials;
                }
                if(responsemsg.Contains("Error:"))
                {
                    commercials.Add(new Commercial(responsemsg));
                    return commercials;
                }

                else if (response.IsSuccessStatusCode)
                {
                    // Each parsed commercial's Image bytes feed its MyImageSource stream.
                    commercials = JsonConvert.DeserializeObject<List<Commercial>>(responsemsg);
                    return commercials;
                }else
                {
                    commercials.Add(new Commercial(responsemsg));
                    return commercials;
                }              
            }
            catch (Exception ex)
            {
                // MainViewModel hands this null on to MainPage.Instance.commercials.
                return null;
            }
        }


        /// <summary>
        /// Fetches product groups with no timeout; count is appended as the last path segment, and
        /// the view models pass 0.
        /// </summary>
        public async Task<List<Group>> GetGroups(int count)
        {
            try
            {
                List<Group> groups = new List<Group>();
                string url = SERVER_ADDRESS.Replace("*", "eu.ngrok") + "/api/shopping/productsgroups/GetGroups/" + count;
                var httpClient = new HttpClient();
                httpClient.Timeout = Timeout.InfiniteTimeSpan;
                HttpResponseMessage response = await httpClient.GetAsync(new Uri(url));
                string responsemsg = await response.Content.ReadAsStringAsync();

                if (responsemsg.Contains("نسخة غير مرخصة"))
                {
                    responsemsg = "نسخة غير مرخصة";
                    groups.Add(new Group(responsemsg));
                    return groups;
                }else
                if (responsemsg.Contains("No type was found that matches the controller named") ||
                    responsemsg.Contains("The resource you are looking for has been removed"))
                {
                    responsemsg = "UPDATE";
                    groups.Add(new Group(responsemsg));
                    return groups;
                }
                if (responsemsg.Contains("EMPTY"))
                {
                    responsemsg = "EMPTY";
                    groups.Add(new Group(responsemsg));
                    return groups;
                }
                if (responsemsg.Contains("Error:"))
                {
                    groups.Add(new Group(responsemsg));
                    return groups;
                }

                else if (response.IsSuccessStatusCode)
                {
                    // On success, MainViewModel reads element 0 of this list, so an empty array
                    // here leaves it with no first group.
                    groups = JsonConvert.DeserializeObject<List<Group>>(responsemsg);                   
                    return groups;
                }else
                {
                    groups.Add(new Group(responsemsg));
                    return groups;
                }          
            }
            catch (Exception ex)
            {
                // Returns null on any exception, which callers store as their list.
                return null;
            }
        }

        /// <summary>
        /// Writes the given object as JSON to activities.txt through the IFileService
        /// implementation that DependencyService resolves for the platform.
        /// </summary>
        void SerializeList(object list)
        {
            // The whole list is serialized, including each activity's updated _IP.
            string myData = JsonConvert.SerializeObject(list);
            var fileService = DependencyService.Get<IFileService>();
            fileService.WriteUserFile(myData, activities);
        }
    }
}
