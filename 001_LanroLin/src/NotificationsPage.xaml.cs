using LanroLin.Model;
using Plugin.Badge.Abstractions;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        /// <summary>
        /// Static, so every NotificationsPage instance shares one list; items added elsewhere show
        /// in any open page without rebinding.
        /// </summary>
        public static ObservableCollection<Notification> Notifications = new ObservableCollection<Notification>(); 
        public NotificationsPage()
        {
            InitializeComponent();
            NotificationsListView.ItemsSource = Notifications;
            // Clearing the selection lets the same row be tapped again without staying
            // highlighted.
            NotificationsListView.ItemTapped += delegate ( object sender , ItemTappedEventArgs itemm )
            {
                ( sender as ListView ).SelectedItem = null;
            };

            // Checked only once, at construction: if notifications arrive later, separators stay
            // hidden and the empty-state image and label stay over the list.
            if(Notifications.Count > 0)
            {
                NotificationsListView.SeparatorVisibility = SeparatorVisibility.Default;
                NotificationImage.IsVisible = false;
                NotificationTitle.IsVisible = false;
            }

            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Notifications.Count > 0)
            {
                try
                {
                    // Fire-and-forget: the try/catch never sees exceptions thrown inside the task,
                    // and the local Notifications list is not cleared here.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        WebServices webServices = new WebServices();
                        await webServices.DeleteNotifications(App.user.ID);

                    });//end of new Task 

                }
                catch
                {

                }
            }

           
        }
        public void SetBadgeText(string text)
        {
           
            TabBadge.SetBadgeText(this, text);

        }

        

       
    }
}
