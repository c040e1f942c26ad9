/*
 * Shows the user's notifications from an app-wide collection, with a placeholder image and title
 * when it is empty. Each time the page appears it rebinds the list and, if there are items, asks
 * the web service to delete the user's notifications in the background. Other code can set the
 * page's tab badge text.
 */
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
        /// Static, so other code can fill it before this page exists.
        /// </summary>
        public static ObservableCollection<Notification> Notifications = new ObservableCollection<Notification>(); 
        public NotificationsPage()
        {
            InitializeComponent();
            // Clearing the selection after a tap stops the row from staying highlighted.
            NotificationsListView.ItemTapped += delegate ( object sender , ItemTappedEventArgs e )
            {
                ( sender as ListView ).SelectedItem = null;
            };

            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A login replaces the list, so it is bound again and the empty state checked each
            // time the page shows.
            NotificationsListView.ItemsSource = Notifications;
            NotificationsListView.SeparatorVisibility = Notifications.Count > 0 ? SeparatorVisibility.Default : SeparatorVisibility.None;
            NotificationImage.IsVisible = Notifications.Count == 0;
            NotificationTitle.IsVisible = Notifications.Count == 0;
            if (Notifications.Count > 0)
            {
                try
                {
                    // This task is not awaited, so OnAppearing returns at once and the server
                    // delete runs later, while the local collection keeps its items.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        await new WebServices().DeleteNotifications(App.user.ID);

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
