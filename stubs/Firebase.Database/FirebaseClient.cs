// Stand-in for the FirebaseDatabase.net package (not served): reads a node of a Firebase Realtime
// Database through its REST API. With FIREBASE_DATABASE_EMULATOR_HOST=host:port set, it asks
// http://host:port/{path}.json?ns={database} instead, as Firebase's own tools do with the emulator.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        public FirebaseClient(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
        }

        internal string BaseUrl { get; }

        public ChildQuery Child(string resourceName) => new ChildQuery(this, resourceName);
    }

    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }
        public T Object { get; }
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        static readonly HttpClient http = new HttpClient();
        readonly FirebaseClient client;
        readonly string path;

        internal ChildQuery(FirebaseClient client, string path)
        {
            this.client = client;
            this.path = path.Trim('/');
        }

        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>(TimeSpan? timeout = null)
        {
            string json;
            using (var cts = new System.Threading.CancellationTokenSource(timeout ?? TimeSpan.FromSeconds(100)))
            {
                var response = await http.GetAsync(BuildUrl(), cts.Token);
                json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException("Firebase answered " + (int)response.StatusCode + ": " + json);
            }

            var items = new List<FirebaseObject<T>>();
            var node = JToken.Parse(json);
            if (node is JObject obj)
            {
                foreach (var property in obj.Properties())
                    if (property.Value.Type != JTokenType.Null)
                        items.Add(new FirebaseObject<T>(property.Name, property.Value.ToObject<T>()));
            }
            else if (node is JArray array)
            {
                for (int i = 0; i < array.Count; i++)
                    if (array[i].Type != JTokenType.Null)
                        items.Add(new FirebaseObject<T>(i.ToString(), array[i].ToObject<T>()));
            }
            return items;
        }

        string BuildUrl()
        {
            var emulator = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST");
            if (string.IsNullOrEmpty(emulator))
                return client.BaseUrl + "/" + path + ".json";
            var database = new Uri(client.BaseUrl).Host.Split('.')[0];
            return "http://" + emulator + "/" + path + ".json?ns=" + Uri.EscapeDataString(database);
        }
    }
}
