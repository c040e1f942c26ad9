/*
 * Shows one product's details, lets the user pick a unit from the product's Details and a
 * quantity, and on save writes the chosen values back onto the same Product object. The
 * three-argument constructor fills the labels and picker, and OnAppearing then restores an earlier
 * choice in edit mode. The chosen product is then handed back in one of two ways. With no caller
 * page, it completes returnTask. Otherwise it goes to the caller's EditProduct or AddToCart, and
 * the page pops itself.
 */
using LanroLin.Model;
using LanroLin.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailsPage : ContentPage
    {

        /// <summary>
        /// Edited in place and handed back as the same object on save.
        /// </summary>
        private Product product;
        /// <summary>
        /// The calling page; null means the result is delivered through returnTask instead.
        /// </summary>
        private  Page page;
        /// <summary>
        /// When true, OnAppearing restores the saved unit and quantity, and saving calls
        /// EditProduct rather than AddToCart.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Completed with the product on save when no caller page was given; TrySetResult keeps a
        /// second save from throwing.
        /// </summary>
        public TaskCompletionSource<Product> returnTask = new TaskCompletionSource<Product>();


        public ProductDetailsPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance and overrides the constructor's index 0; ContainerIndex
            // holds the string written on save, so "2" selects the third unit and shows that
            // unit's stored Quantity.
            if (isEdit)
            {
                SaveButton.Text = "حفظ";

                int n = int.Parse(product.ContainerIndex);
                ContainerPicker.SelectedIndex = n;
                QuantityText.Text = product.Details[n].Quantity;
            }

            // Without a logged-in user (null Username) prices are shown as a dash.
            if (App.user.Username == null)
            {
                Prices.Text = "-";
            }
            else
            {
                Prices.Text = product.OverallPrices;
            }

        }

        public ProductDetailsPage(Product p, Page page, bool isEdit)
        {
            InitializeComponent();
            product = p;
            this.page = page;
            this.isEdit = isEdit;
            // The picker lists Details directly, so SelectedIndex indexes product.Details in the
            // save handler.
            ContainerPicker.ItemsSource = product.Details;
            ScrollDownIndicator.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Scrolls until the end of the Prices label is in view.
                    MyScrollView.ScrollToAsync(Prices, ScrollToPosition.End, true);
                }),
                NumberOfTapsRequired = 1
            });

            // Sets the indicator colour once before any scrolling; if sizes are not yet measured,
            // the handler's catch absorbs the error.
            MyScrollView_Scrolled(null, new ScrolledEventArgs(0, 0));
            NavigationPage.SetHasNavigationBar(this, false);
            Name.Text = product.Name;
            // The scientific-name row is hidden when the value is null or "-"; packaging below
            // follows the same rule.
            if (product.ScientificName != null)
            {
                if (product.ScientificName.Equals("-"))
                {
                    SName.IsVisible = false;
                    SNameTitle.IsVisible = false;
                }
                else
                {
                    SName.Text = product.ScientificName;
                }
            }
            else
            {
                SName.IsVisible = false;
                SNameTitle.IsVisible = false;
            }


            if (product.FormPackaging != null)
            {
                if (product.FormPackaging.Equals("-"))
                {
                    PackagingForm.IsVisible = false;
                    PackagingFormTitle.IsVisible = false;
                }
                else
                {
                    PackagingForm.Text = product.FormPackaging;
                }
            }
            else
            {
                PackagingForm.IsVisible = false;
                PackagingFormTitle.IsVisible = false;
            }

            Containers.Text =product.OverallUnits;

            ImageProduct.Source = product.ImmageSource;

            // Leaving Details empty keeps SelectedItem null, which the save handler later rejects
            // through its zero-total check.
            if (product.Details != null)
            { // Select the first unit for the product
                if (product.Details.Count > 0)
                    ContainerPicker.SelectedIndex = 0;
            }
        }

        private void GoBack(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void MyScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            try
            {
                // Gray means more than 32 units remain below: content 1000, view 600 gives 400; at
                // ScrollY 300, 400 > 332 stays gray; at 380, 400 > 412 fails and it turns
                // transparent.
                double height = MyScrollView.ContentSize.Height - MyScrollView.Height;
                double buffer = 32;
                if (height > e.ScrollY + buffer)
                {
                    ScrollDownIndicator.TextColor = Color.Gray;
                }
                else
                {
                    ScrollDownIndicator.TextColor = Color.Transparent;
                }
            }
            catch { }


        }

        private void Decrease_Clicked(object sender, EventArgs e)
        {
            // Blank input counts as 0; a value already at 0 is not decremented; unparsable text
            // raises an alert.
            if (QuantityText.Text.Trim().Equals("")) QuantityText.Text = "0";

            try
            {
                Single n = Single.Parse(QuantityText.Text);
                if (n != 0)
                {
                    n--;
                    QuantityText.Text = n.ToString();
                }
            }
            catch (Exception)
            {
                DisplayAlert("تنبيه", "يرجى ادخال القيم بالصورة الصحيحة", "ok");
            }
        }
        private void Increase_Clicked(object sender, EventArgs e)
        {
            // Same blank and parse handling as Decrease_Clicked, without a lower limit.
            if (QuantityText.Text.Trim().Equals("")) QuantityText.Text = "0";

            try
            {
                Single n = Single.Parse(QuantityText.Text);
                n++;
                QuantityText.Text = n.ToString();
            }
            catch (Exception)
            {
                DisplayAlert("تنبيه", "يرجى ادخال القيم بالصورة الصحيحة", "ok");
            }

        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Saving needs a logged-in user; otherwise a toast is shown and the login page pushed.
            if (App.user.Username == null)
            {
                GenUtils.ShowToast("يرجى تسجيل الدخول قبل الاستمرار");
                await Navigation.PushAsync(new LoginPage());

                return;
            }

            Single Total = 0;
            Single Quantity = 0;
            Single ChosenPrice = 0;

            ProductDetails pd = (ProductDetails)ContainerPicker.SelectedItem;
            // Total is quantity times the unit's Old_Quantity (3 × "12" = 36); ChosenPrice is
            // quantity times the unit's Price. Any parse failure or null unit leaves Total at 0.
            try
            {
                Quantity = Single.Parse(QuantityText.Text);
                Single oldMin = Single.Parse(pd.Old_Quantity);
                product.Details[ContainerPicker.SelectedIndex].Quantity = QuantityText.Text;

                Total += (Quantity * oldMin);
                ChosenPrice = (Quantity * Single.Parse(product.Details[ContainerPicker.SelectedIndex].Price));

            }
            catch { Quantity = 0; }

            // A zero total stops here with an alert and keeps the page open.
            if (Total == 0)
            {
                await DisplayAlert("تنبيه", "يرجى اختيار الكمية قبل الاستمرار", "ok");
                return;
            }
            // Values are stored as strings; ContainerIndex is what OnAppearing parses back in edit
            // mode.
            product.QuantitySold = Total.ToString();
            product.ChosenContainer = pd.UnitType;
            product.ChosenQuantity = Quantity.ToString();
            product.ContainerIndex = ContainerPicker.SelectedIndex.ToString();
            product.Total = ChosenPrice.ToString();
            try
            {
                // This path returns without popping the page.
                if (page == null)
                {
                    returnTask.TrySetResult(product);
                    return;
                }
                // Only GroupProductsPage and MainPage callers receive the product; exceptions from
                // these calls are swallowed and the page still pops.
                if (isEdit)
                {
                    if (page is GroupProductsPage) ((GroupProductsPage)page).EditProduct(product);
                    if (page is MainPage) ((MainPage)page).EditProduct(product);
                }
                else
                {
                    if (page is GroupProductsPage) ((GroupProductsPage)page).AddToCart(product);
                    if (page is MainPage) ((MainPage)page).AddToCart(product);

                }
            }
            catch { }
            await Navigation.PopAsync();
        }
    }
}
