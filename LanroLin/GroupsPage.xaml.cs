/*
 * Shows a searchable list of product groups and opens a group's products page when one is tapped.
 * The constructor binds a GroupViewModel and runs its LoadCommand; pull-to-refresh runs the same
 * command. The public groupsList field is read by the search filter and by the pull-to-refresh
 * toggle, but this class never assigns it, so both do nothing while it is null. OnAppearing fills
 * the shared MainPage.Cart from Cart.txt when it is still null. CheckRefresh and StartRefresh let
 * outside code drive the refresh spinner through the static Instance.
 */
using LanroLin.Model;
using LanroLin.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupsPage : ContentPage
    {
        public List<Group> groupsList;
        ObservableCollection<Product> products;
        /// <summary>
        /// Set to the most recently constructed page, so it refers to that page even when an older
        /// one is still on the stack.
        /// </summary>
        public static GroupsPage Instance;
        bool isChecked;
        public GroupsPage()
        {
            InitializeComponent();
            Instance = this;
            BindingContext = new GroupViewModel();
            GroupsListView.ItemTapped += async (sender, e) => {
                (sender as ListView).SelectedItem = null;
                // A group whose name is exactly "xxxxx" cannot be opened.
                Group item = (Group)e.Item;  if (item.Group_Name.Equals("xxxxx"))
                {
                    return;
                }

                await GetGroupProducts(item);

            };
            // Pull-to-refresh is enabled only when the first group scrolls into view. When any
            // other row appears it is disabled, so pulling works only near the top of the list.
            GroupsListView.ItemAppearing += (object sender, ItemVisibilityEventArgs item) =>
            {
                if (groupsList == null)
                {
                    return;
                }
                if (groupsList.IndexOf((Group)item.Item) == 0)
                {
                    Refresher.IsEnabled = true;
                }
                else
                {
                    Refresher.IsEnabled = false;
                }
            };

            (BindingContext as BaseViewModel)?.LoadCommand.Execute(null);
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // An existing in-memory cart is kept, so the file is read at most once per app session
            // until MainPage.Cart is set back to null.
            if(MainPage.Cart == null)
            {
                if(DependencyService.Get<IFileService>().IsFileExist("Cart.txt"))
                {
                    // The file holds a JSON array of Product objects.
                    MainPage.Cart = JsonConvert.DeserializeObject<ObservableCollection<Product>>(DependencyService.Get<IFileService>().GetUserFile("Cart.txt"));
                }
                else
                {
                    MainPage.Cart = new ObservableCollection<Product>();
                }
            }
        }
        private async Task GetGroupProducts(Group group)
        {
            await Navigation.PushAsync(new GroupProductsPage(group));
        }

        /// <summary>
        /// Returns true only when the first returned product has no Msg. The "Error:" and "EMPTY"
        /// messages raise an alert and then fall through to return false at the end.
        /// </summary>
        private async Task<bool> ExecuteGetGroupProducts(Group group)
        {
            products = await new WebServices().GetGroupProducts(group.Group_No, 0);
            
            if (products == null)
            {
                await DisplayAlert("تنبيه", "حدث خطأ أثناء الاتصال", "ok");
                return false;
            }


            if (products[0].Msg != null)
            {
                if (products[0].Msg.Contains("Error:"))
                {
                    await DisplayAlert("تنبيه", products[0].Msg, "ok");
                }
                else if (products[0].Msg == "EMPTY")
                {
                    await DisplayAlert("تنبيه", "لا يوجد أصناف في هـذه المجموعة", "ok");
                }

                // On a tunnel "not found" message, activities are refreshed. If the first activity
                // has a new IP, that IP becomes the server address and the request is retried
                // once. Because isChecked is only ever set to true, later failures on this page go
                // straight to the offline alert.
                if (products[0].Msg.Contains("Tunnel") && products[0].Msg.Contains("not found"))
                {
                    if (await new WebServices().UpdateActivities())
                    {
                        if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
                        {
                            WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetGroupProducts(group);
                            }
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                else if (products[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (products[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
            }
            else
            {
               return true;
            }

            // Reached for the Error/EMPTY messages and any message not recognised above.
            return false;
        }

        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Nothing is filtered while the groups have not loaded.
            if (groupsList == null)
            {
                return;
            }
            GroupsListView.BeginRefresh();
            string keyword = searchBar.Text;

            if (!keyword.Trim().Equals(""))
            {
                // The match is a case-insensitive substring test, so the keyword "ab" matches a
                // group named "Abc".
                GroupsListView.ItemsSource = groupsList.FindAll(s => s.Group_Name.ToLower().Contains(keyword.ToLower()));
            }
            else
            {
                // A blank or whitespace-only keyword restores the full list.
                GroupsListView.ItemsSource = groupsList;
            }
            GroupsListView.EndRefresh();
        }
        void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        void Cart_Clicked(object sender, EventArgs e)
        {
            // A null cart and an empty cart both show the same alert, and no navigation happens.
            if (MainPage.Cart == null)
            {
                DisplayAlert("تنبيه", "لا يوجد أصناف في السلة", "ok");
                return;
            }

            if (MainPage.Cart.Count == 0)
            {
                DisplayAlert("تنبيه", "لا يوجد أصناف في السلة", "ok");
                return;
            }

            Navigation.PushAsync(new CartPage());
        }

        /// <summary>
        /// Stops the spinner and disables pulling. It does nothing if no refresh is in progress.
        /// </summary>
        public void CheckRefresh()
        {
            if (Refresher.IsRefreshing)
            {
                Refresher.IsRefreshing = false;
                Refresher.IsEnabled = false;
            }
        }

        public void StartRefresh()
        {
            // Enables the view before setting IsRefreshing, then starts the spinner only if it is
            // not already running.
            Refresher.IsEnabled = true;
            if (!Refresher.IsRefreshing)
            {
                Refresher.IsRefreshing = true;
            }
        }

        /// <summary>
        /// Reloads the groups through the same LoadCommand the constructor runs.
        /// </summary>
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            (BindingContext as BaseViewModel)?.LoadCommand.Execute(null);
        }
    }
}
