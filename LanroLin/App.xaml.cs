using System.Collections.Generic;
using System.Threading.Tasks;
using LanroLin.Model;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        // The shop's own activity, used until UpdateActivities has saved activities.txt.
        const string ActivityID = "1023";
        const string ActivityDatabase = "lanrolin-shops";
        const string activities = "activities.txt";

        /// <summary>
        /// A guest until a login replaces it.
        /// </summary>
        public static User user = new User();
        public static List<ActivityPlace> activityList;
        public static string errorMessage;

        public App()
        {
            InitializeComponent();
            activityList = GetActivities();
            MainPage = new NavigationPage(new SplashPage());
        }

        static List<ActivityPlace> GetActivities()
        {
            var fileService = DependencyService.Get<IFileService>();
            if (fileService.IsFileExist(activities))
            {
                return JsonConvert.DeserializeObject<List<ActivityPlace>>(fileService.GetUserFile(activities));
            }
            return new List<ActivityPlace> { new ActivityPlace { ID = ActivityID, Url = ActivityDatabase } };
        }

        public static Task<bool> IsConnected()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                errorMessage = "لا يوجد اتصال بالانترنت";
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Replaces only the first occurrence of search; the text is returned as it is when search
        /// is not found.
        /// </summary>
        public static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
