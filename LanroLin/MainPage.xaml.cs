/*
 * Runs the main catalogue page and a process-wide shopping cart kept in memory and mirrored to
 * "Cart.txt" through IFileService. The constructor wires the selection handlers and runs the view
 * model's LoadCommand. A product tap opens ProductDetailsPage in edit mode if the item is already
 * in the cart, otherwise in add mode; that page receives this instance and can call AddToCart or
 * EditProduct. EditProduct writes to the slot recorded in indexToEdit by whichever step opened the
 * page. The Execute* helpers share one pattern: a "Tunnel…not found" reply refreshes activities,
 * switches SERVER_ADDRESS and retries once, guarded by isChecked.
 */
using LanroLin.Model;
using LanroLin.ViewModel;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Timers;
using System.Collections.ObjectModel;
using Xamarin.Essentials;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// Items the carousel timer scrolls through. Each tick reads it, so an empty list or null
        /// stops the timer.
        /// </summary>
        public List<Commercial> commercials = new List<Commercial>();
        ObservableCollection<Product> productsList = new ObservableCollection<Product>();
        /// <summary>
        /// Filled by ExecuteGetSupportPhones and handed to SupportPage only when that call returns
        /// true.
        /// </summary>
        List<Support> supportList;
        List<Group> groups;
        /// <summary>
        /// One-retry guard shared by all three Execute* methods. It is set true before the
        /// recursive retry. ExecuteGetProductsGroups and ExecuteGetSupportPhones set it back to
        /// false only when the retry also hits the tunnel case on a changed address.
        /// ExecuteGetGroupProducts never clears it.
        /// </summary>
        bool isChecked;
        System.Timers.Timer TimerObj;
        /// <summary>
        /// Next carousel slide to scroll to. It starts at 1, so the first tick moves off slide 0.
        /// </summary>
        int carouselIndex = 1;
        /// <summary>
        /// Static so it outlives this page and can be reached through the class. It stays null
        /// until InitializeCart first runs.
        /// </summary>
        public static ObservableCollection<Product> Cart;
        /// <summary>
        /// Cart slot that EditProduct overwrites. It is set when an existing cart entry is opened
        /// for editing, either from the product tap handler or from AddToCart.
        /// </summary>
        int indexToEdit = 0;
        /// <summary>
        /// Static handle to the most recently constructed page, assigned after the cart is
        /// initialised.
        /// </summary>
        public static MainPage Instance;
        public MainPage()
        {
            InitializeComponent();
            // InitializeCart must run before any product tap, because the tap handler indexes Cart
            // directly.
            CheckLoginStatus();
            InitializeCart();
            Instance = this;

            commercials = new List<Commercial>();

            // LoadCommand at the end of the constructor is executed only if this object turns out
            // to be a BaseViewModel.
            BindingContext = new MainViewModel();

            productsList = new ObservableCollection<Product>();

            ProductsCollection.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
            {
                var collectionView = sender as CollectionView;

                // Setting SelectedItem to null at the end of this handler raises SelectionChanged
                // again. This guard ends that second call.
                if(collectionView.SelectedItem == null)
                {
                    return;
                }
              
                var product = e.CurrentSelection.FirstOrDefault() as Product;
                // A product named exactly "xxxxx" opens no page, and its selection is left as it
                // is.
                if (product.Name == "xxxxx")
                {
                    return;
                }
                // Cart entries are matched here by Item_No, unlike AddToCart, which matches by
                // Name and ChosenContainer. Example: with cart items numbered 5 and 9, tapping
                // item 9 sets indexToEdit to 1 and opens the cart copy with true for edit mode.
                bool isInCart = false;
                for (int j = 0; j < Cart.Count; j++)
                {
                    if (Cart[j].Item_No == product.Item_No)
                    {
                        indexToEdit = j;
                        Navigation.PushAsync(new ProductDetailsPage(Cart[j], this, true));
                        isInCart = true;
                        break;
                    }
                }
                if (!isInCart)
                {
                    Navigation.PushAsync(new ProductDetailsPage(product, this, false));
                }

                collectionView.SelectedItem = null;
            };


            // SelectedGroup is placed at Start when right-to-left and at End otherwise.
            if (Localization.Current.IsRightToLeft)
            {
                SelectedGroup.HorizontalOptions = LayoutOptions.Start;
            }
            else
            {
                SelectedGroup.HorizontalOptions = LayoutOptions.End;
            }
            // Logged-out users get a toast and the login page. Logged-in users go to GroupsPage
            // through GetProductsGroups.
            SelectedGroup.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if(App.user.Username == null)
                    {
                        ToastConfig toastConfig = new ToastConfig("يرجى تسجيل الدخول قبل الاستمرار");
                        toastConfig.SetDuration(1500);
                        toastConfig.SetMessageTextColor(System.Drawing.Color.Black);
                        toastConfig.SetBackgroundColor(Color.FromHex("#F2AB53"));
                        UserDialogs.Instance.Toast(toastConfig);
                        await Navigation.PushAsync(new LoginPage());
                    }
                    else
                    {
                        await GetProductsGroups();
                    }
                }),
                NumberOfTapsRequired = 1
            });

            GroupCollectionView.SelectionMode = SelectionMode.Single;
            GroupCollectionView.SelectionChanged += async (object sender, SelectionChangedEventArgs e) =>
            {
                // The selection is cleared first so the same group can be tapped again. The clear
                // fires a second event whose null SelectedItem fails this check.
                if (((CollectionView)sender).SelectedItem != null)
                {
                    ((CollectionView)sender).SelectedItem = null;
                    var item = e.CurrentSelection.FirstOrDefault() as Group;
                    // Groups named "xxxxx" are skipped, the same as products in the tap handler
                    // above.
                    if (item.Group_Name == "xxxxx")
                    {
                        return;
                    }
                    if (App.user.Username == null)
                    {
                        ToastConfig toastConfig = new ToastConfig("يرجى تسجيل الدخول قبل الاستمرار");
                        toastConfig.SetDuration(1500);
                        toastConfig.SetMessageTextColor(System.Drawing.Color.Black);
                        toastConfig.SetBackgroundColor(Color.FromHex("#F2AB53"));
                        UserDialogs.Instance.Toast(toastConfig);
                        await Navigation.PushAsync(new LoginPage());
                    }
                    else
                    {
                        // GetGroupProducts only pushes GroupProductsPage. ExecuteGetGroupProducts
                        // is not called on this path.
                        await GetGroupProducts(item);
                    }
                }
            };
            if (BindingContext is BaseViewModel bvm)
                bvm.LoadCommand.Execute(null);
        }
        /// <summary>
        /// Swaps the icon and attaches the handler for the current state while detaching the other
        /// one. After login or logout, a tap on LogImage then reaches the handler that matches the
        /// new state. A null Username counts as logged out.
        /// </summary>
        internal void CheckLoginStatus()
        {
            if (App.user.Username == null)
            {
                LogImage.Source = ImageSource.FromFile("user.png");
                LogImage.Clicked += Login_Clicked;
                LogImage.Clicked -= Logout_Clicked;
            }
            else
            {
                LogImage.Source = ImageSource.FromFile("logout.png");
                LogImage.Clicked -= Login_Clicked;
                LogImage.Clicked += Logout_Clicked;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the cart badge reflects changes made on other pages.
            InitializeCart();
            // The notifications badge is cleared with an empty string when the list is null or
            // empty. Otherwise it shows the count.
            if (NotificationsPage.Notifications == null || NotificationsPage.Notifications.Count == 0)
            {
                MainTabbedPage.NotificationsInstance.SetBadgeText("");
            }
            else
            {
                MainTabbedPage.NotificationsInstance.SetBadgeText(NotificationsPage.Notifications.Count.ToString());
            }
        }

        /// <summary>
        /// Loads the cart only once per process. The first call reads Cart.txt if it exists and
        /// sets the badge. With no file it starts an empty cart and leaves the badge alone. Later
        /// calls skip the file and only refresh the badge. It requires MainTabbedPage.CartInstance
        /// to be set whenever the badge line runs.
        /// </summary>
        private static void InitializeCart()
        {
            if (Cart == null)
            {
                if (DependencyService.Get<IFileService>().IsFileExist("Cart.txt"))
                {
                    Cart = JsonConvert.DeserializeObject<ObservableCollection<Product>>(DependencyService.Get<IFileService>().GetUserFile("Cart.txt"));
                    MainTabbedPage.CartInstance.SetBadgeText(Cart.Count.ToString());
                }
                else
                {
                    Cart = new ObservableCollection<Product>();
                }
            }
            else
            {
                MainTabbedPage.CartInstance.SetBadgeText(Cart.Count.ToString());
            }
        }

        private void SendByWhatsApp(object sender, EventArgs e)
        {
            // This value contains neither "00218" nor "+218" and starts with "218", so it follows
            // the branch that inserts only "+", giving "+218900000000".
            var phone = "218900000000";
            // Numbers are normalized to the +218 form. A leading "00218" becomes "+218", a leading
            // 0 becomes "+218", a leading "218" gets only the "+", and a number without a prefix
            // has "+218" prepended. The original string is passed as the second argument.
            if (phone.Contains("00218"))
            {
                phone = App.ReplaceFirst(phone, "00218", "+218");
                Xamarin.Forms.OpenWhatsApp.Chat.Open(phone, phone);
            }
            else if (!phone.Contains("+218"))
            {
                if (phone.ElementAt(0) == '0')
                {
                    phone = App.ReplaceFirst(phone, "0", "+218");
                    Xamarin.Forms.OpenWhatsApp.Chat.Open(phone, phone);
                }
                else
                {
                    Xamarin.Forms.OpenWhatsApp.Chat.Open(phone.Insert(0, phone.StartsWith("218") ? "+" : "+218"), phone);
                }
            }
            else
            {
                Xamarin.Forms.OpenWhatsApp.Chat.Open(phone, phone);
            }
        }

        private void SendBySMS(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Assumes the button's BindingContext is a Group and shows its name in an alert.
        /// </summary>
        private void ImageProduct_Clicked(object sender, EventArgs e)
        {
            object context = ((Button)sender).BindingContext;
            if (context != null)
            {
                Group group = context as Group;
                DisplayAlert("ok", group.Group_Name, "ok");
            }
        }

        private async void Login_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage());
        }

        /// <summary>
        /// On confirmation, logout deletes the stored user file and replaces App.user with a new
        /// User. CheckLoginStatus then sees a null Username and switches LogImage back to the login
        /// icon and handler.
        /// </summary>
        private async void Logout_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("تنبيه", "تسجيل الخروج؟", "خروج", "الغاء"))
            {
                DependencyService.Get<IFileService>().DeleteUserFile("User.txt");
                    App.user = new User();
                CheckLoginStatus();
                ToastConfig toastConfig = new ToastConfig("تم تسجيل الخروج");
                toastConfig.SetDuration(800);
                toastConfig.SetMessageTextColor(System.Drawing.Color.Black);
                toastConfig.SetBackgroundColor(Color.FromHex("#F2AB53"));
                UserDialogs.Instance.Toast(toastConfig);
            }
        }
        /// <summary>
        /// Navigation only. GroupProductsPage receives the group and does its own loading.
        /// </summary>
        private async Task GetGroupProducts(Group group)
        {
            await Navigation.PushAsync(new GroupProductsPage(group));
        }
        /// <summary>
        /// Fetches a group's products and returns true only when the first item's Msg is null. The
        /// server reports status in element 0's Msg. Any message path ends in false. For example,
        /// "EMPTY" shows the no-items alert, matches none of the later branches, and falls through
        /// to the final return false.
        /// </summary>
        private async Task<bool> ExecuteGetGroupProducts(Group group)
        {

            productsList = await new WebServices().GetGroupProducts(group.Group_No, 0);
            if (productsList == null)
            {
                await DisplayAlert("تنبيه", "حدث خطأ أثناء الاتصال", "ok");
                return false;
            }
            if (productsList[0].Msg != null)
            {
                if (productsList[0].Msg.Contains("Error:"))
                {
                    await DisplayAlert("تنبيه", productsList[0].Msg, "ok");
                }
                else if (productsList[0].Msg == "EMPTY")
                {
                    await DisplayAlert("تنبيه", "لا يوجد أصناف في هـذه المجموعة", "ok");
                }

                // A tunnel failure calls UpdateActivities. If the first activity's IP differs from
                // SERVER_ADDRESS, the method switches to it and retries once. If the IP is
                // unchanged, or the retry was already used, it alerts and returns false.
                if ((productsList[0].Msg.Contains("Tunnel") && productsList[0].Msg.Contains("not found")))
                {
                    if (await new WebServices().UpdateActivities())
                    {
                        if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
                        {
                            WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                // Recursive retry against the new address. Because isChecked stays
                                // true here, any later tunnel failure in this method alerts
                                // instead of retrying.
                                return await ExecuteGetGroupProducts(group);
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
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
                else if (productsList[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                else if (productsList[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        private async Task GetProductsGroups()
        {
            await Navigation.PushAsync(new GroupsPage());
        }

        /// <summary>
        /// Same status handling as ExecuteGetGroupProducts, applied to GetGroups. Here "EMPTY" is
        /// reported with the wrong-credentials message.
        /// </summary>
        private async Task<bool> ExecuteGetProductsGroups()
        {
            groups = await new WebServices().GetGroups(0);
            if (groups == null)
            {
                // The alert is queued on the main thread without awaiting it, so false is returned
                // before the alert appears.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("تنبيه", "حدث خطأ أثناء الاتصال", "ok");
                });
                return false;
            }
            if (groups[0].Msg != null)
            {
                if (groups[0].Msg.Contains("Error:"))
                {
                    await DisplayAlert("تنبيه", groups[0].Msg, "ok");
                }
                // Every branch of this block returns, so the checks below it run only for messages
                // other than the tunnel failure.
                if ((groups[0].Msg.Contains("Tunnel") && groups[0].Msg.Contains("not found")))
                {
                    if (await new WebServices().UpdateActivities())
                    {
                        if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
                        {
                            WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetProductsGroups();
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                isChecked = false;
                                return false;
                            }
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

                if ((groups[0].Msg.Contains("Tunnel") && groups[0].Msg.Contains("not found")))
                {
                    await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                }
                else if (groups[0].Msg == "EMPTY")
                {
                    await DisplayAlert("تنبيه", "اسم المستخدم أو كلمة المرور غير صحيحة", "ok");
                }
                else if (groups[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                }
                else if (groups[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                }
                // Any non-null Msg yields false, whether or not an alert matched it.
                return false;
            }
            else
            {
                return true;
            }
        }


        private async void CallUs_Clicked(object sender, EventArgs e)
        {
            // The loading overlay stays up for the whole using block, covering the connectivity
            // check and the web call, and closes when the block exits, including on the early
            // return.
            using (UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Clear))
            {
                await Task.Delay(100);
                if (!await App.IsConnected())
                {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }
                if (await ExecuteGetSupportPhones())
                {
                    await Navigation.PushAsync(new SupportPage(supportList));
                }
            }
        }

        /// <summary>
        /// Fetches support contacts into supportList. It returns true only for a non-empty list
        /// whose first Msg is null. A null list means a connection alert and an empty list a
        /// no-data alert; both are queued without awaiting before false is returned. After that it
        /// follows the same tunnel, retry and message handling as ExecuteGetProductsGroups.
        /// </summary>
        private async Task<bool> ExecuteGetSupportPhones()
        {
            supportList = await new WebServices().GetSupportPhones();
            if (supportList == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("تنبيه", "حدث خطأ أثناء الاتصال", "ok");
                });
                return false;
            }
            if (supportList.Count == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("تنبيه", "لا يوجد بيانات حاليا", "ok");
                });
                return false;
            }
            if (supportList[0].Msg != null)
            {
                if (supportList[0].Msg.Contains("Error:"))
                {
                    await DisplayAlert("تنبيه", supportList[0].Msg, "ok");
                }
                if ((supportList[0].Msg.Contains("Tunnel") && supportList[0].Msg.Contains("not found")))
                {
                    if (await new WebServices().UpdateActivities())
                    {
                        if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
                        {
                            WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteGetSupportPhones();
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                isChecked = false;
                                return false;
                            }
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
                else if (supportList[0].Msg == "EMPTY")
                {
                    await DisplayAlert("تنبيه", "اسم المستخدم أو كلمة المرور غير صحيحة", "ok");
                }
                else if (supportList[0].Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                }
                else if (supportList[0].Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        private void SelectedGroup_Clicked(object sender, EventArgs e)
        {
            DisplayAlert("ok", "ok", "ok");
        }

        /// <summary>
        /// Adds a product or reopens its existing line. A cart entry counts as the same item only
        /// if both Name and ChosenContainer match. In that case its details open in edit mode and
        /// indexToEdit records the slot, and nothing is added. Example: with "Tea"/"Box" in the
        /// cart, adding "Tea"/"Box" opens that line, while "Tea"/"Bag" is appended as a new line.
        /// </summary>
        public void AddToCart(Product product)
        {
            bool isFound = false;
            for (int i = 0; i < Cart.Count; i++)
            {
                if (Cart[i].Name == product.Name)
                {
                    if (Cart[i].ChosenContainer == product.ChosenContainer)
                    {
                        isFound = true;
                        indexToEdit = i;
                        Navigation.PushAsync(new ProductDetailsPage(Cart[i], this, true));
                        break;
                    }
                }

            }
            if (!isFound)
            {
                Cart.Add(product);
                var toastConfig = new ToastConfig("تمت اضافة الصنف");
                toastConfig.SetDuration(800);
                toastConfig.SetMessageTextColor(System.Drawing.Color.Black);
                toastConfig.SetBackgroundColor(Color.FromHex("#F2AB53"));
                UserDialogs.Instance.Toast(toastConfig);

                // Every addition is persisted right away, and the badge is updated with the new
                // count.
                SerializeList(Cart);
                MainTabbedPage.CartInstance.SetBadgeText(Cart.Count.ToString());
            }
        }
        /// <summary>
        /// Overwrites the slot recorded in indexToEdit, so it relies on that index having been set
        /// when this entry's details page was opened. The count is unchanged, so the badge is not
        /// touched.
        /// </summary>
        public void EditProduct(Product product)
        {
            Cart[indexToEdit] = product;
            var toastConfig = new ToastConfig("تم تعديل الصنف");
            toastConfig.SetDuration(800);
            toastConfig.SetMessageTextColor(System.Drawing.Color.Black);
            toastConfig.SetBackgroundColor(Color.FromHex("#F2AB53"));
            UserDialogs.Instance.Toast(toastConfig);
            SerializeList(Cart);
        }
        private void SerializeList(object list)
        {
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
            // Ignore leaves out properties that would loop back to an object already being
            // written, instead of throwing during serialisation.
            jsonSerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            var serializedProdsObj = JsonConvert.SerializeObject(list, Formatting.None, jsonSerializerSettings);

            // Overwrites Cart.txt with the whole cart. InitializeCart reads this file back the
            // next time Cart is null.
            DependencyService.Get<IFileService>().WriteUserFile(serializedProdsObj, "Cart.txt");

        }

        /// <summary>
        /// Pull-to-refresh re-runs the same LoadCommand the constructor runs.
        /// </summary>
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            if (BindingContext is BaseViewModel bvm)
                bvm.LoadCommand.Execute(null);
        }
        /// <summary>
        /// Ends the spinner if one is showing. The checks make this and StartRefresh safe to call
        /// repeatedly.
        /// </summary>
        public void CheckRefresh()
        {
            if (Refresher.IsRefreshing)
            {
                Refresher.IsRefreshing = false;
            }
        }
        /// <summary>
        /// Pauses the carousel timer while refreshing and shows the spinner. StartTimer later
        /// re-enables the existing timer rather than creating a new one.
        /// </summary>
        public void StartRefresh()
        {
            if(TimerObj != null)
            {
                TimerObj.Enabled = false;
            }
            if (!Refresher.IsRefreshing)
            {
                Refresher.IsRefreshing = true;
            }
        }
        /// <summary>
        /// Creates the 3000 ms repeating timer on the first call only. Later calls just re-enable
        /// it after StartRefresh or a Stop.
        /// </summary>
        public void StartTimer()
        {
            if (TimerObj == null)
            {
                TimerObj = new System.Timers.Timer
                {
                    Interval = 3000,
                    AutoReset = true,
                    Enabled = true
                };
                // Elapsed runs on a thread-pool thread, so each tick moves to the UI thread before it
                // touches the carousel. carouselIndex is the next slide to show; after the last slide
                // it wraps to 0 and the next tick shows slide 1. With 3 commercials the ticks scroll
                // to 1, 2, then 0, then 1 again.
                TimerObj.Elapsed += (object sender, ElapsedEventArgs e) => Device.BeginInvokeOnMainThread(() =>
                {
                    // A null or empty commercials list stops the timer, which leaves Enabled false
                    // until StartTimer runs again.
                    if (commercials != null)
                    {
                        if (commercials.Count > 0)
                        {
                            if (carouselIndex == commercials.Count)
                            {
                                CommercialsListView.ScrollTo(0);
                                carouselIndex = 1;
                                return;
                            }
                            CommercialsListView.ScrollTo(carouselIndex);
                            carouselIndex++;
                        }
                        else
                        {
                            TimerObj.Stop();
                        }
                    }
                    else
                    {
                        TimerObj.Stop();
                    }
                });
                TimerObj.Start();
            }
            else
            {
                if (!TimerObj.Enabled)
                {
                    TimerObj.Enabled = true;
                }
            }
        }

    }
}
