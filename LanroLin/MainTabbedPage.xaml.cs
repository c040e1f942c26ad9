/*
 * Builds the app's bottom tab shell with home, cart and notifications tabs, each page wrapped in
 * its own NavigationPage. The shell and its three pages are published through static fields so
 * other code can reach them. Those fields stay null until this constructor runs, and they are
 * overwritten if another instance is built. ReturnHome switches back to the first tab.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : Xamarin.Forms.TabbedPage
    {
        public static CartPage CartInstance;
        public static MainPage MainInstance;
        public static NotificationsPage NotificationsInstance;
        public static MainTabbedPage Instance;
        /// <summary>
        /// Children[0] is the home tab only because it is added first in the constructor.
        /// </summary>
        public void ReturnHome()
        {
            this.CurrentPage = this.Children[0];
        }
        public MainTabbedPage()
        {
            InitializeComponent();

            // Instance and CartInstance are assigned before MainPage is constructed, so MainPage's
            // constructor can already read them.
            Instance = this;
            CartInstance = new CartPage();
            NotificationsInstance = new NotificationsPage();
            MainInstance = new MainPage();




            BarBackgroundColor = Color.FromHex("#FF9A23");
            SelectedTabColor = Color.Black;
            UnselectedTabColor = Color.FromHex("#4d4d4d");

            // On<Android>() only affects Android, so other platforms keep their own tab placement.
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            NavigationPage.SetHasNavigationBar(this, false);

            var homeTab = new NavigationPage(MainInstance)
            {
                IconImageSource = "home.png",
                Title = "الرئيسية"
            };

            var cartTab = new NavigationPage(CartInstance)
            {
                IconImageSource = "bagg.png",
                Title = "السلة"
            };

            var notificationsTab = new NavigationPage(NotificationsInstance)
            {
                IconImageSource = "bell.png",
                Title = "الاشعارات"
            };

            // The order of these adds sets the tab order and the index that ReturnHome uses.
            Children.Add(homeTab);
            Children.Add(cartTab);
            Children.Add(notificationsTab);


            CurrentPage = homeTab;




        }
    }
}
