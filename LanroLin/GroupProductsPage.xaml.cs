/*
 * Shows one product group as a paged list that loads another page from the web service each time
 * its last row scrolls into view, and can switch to a paged name search inside the group.
 * currentIndex is the offset of the next page and isByName picks which fetch the scroll handler
 * uses. unfilteredProducts and unfilteredIndex save the plain listing so that clearing the search
 * text restores it and resumes paging where it stopped. Tapping a product or adding one that is
 * already in the shared cart opens it for editing. EditProduct then overwrites the slot recorded
 * in indexToEdit, and every cart change is written back to a file.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanroLin.Model;
using LanroLin.ViewModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace LanroLin
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupProductsPage : ContentPage
	{
		/// <summary>
		/// The collection bound to the list view; it stays null until the first page arrives
		/// through one of the range methods.
		/// </summary>
		public ObservableCollection<Product> products;
		/// <summary>
		/// The most recently fetched page, shared between each Execute method and its caller.
		/// </summary>
		public ObservableCollection<Product> rangeList;
		public ObservableCollection<Product> unfilteredProducts = new ObservableCollection<Product>();

		public static GroupProductsPage Instance;

		private WebServices services = new WebServices();

		/// <summary>
		/// Cancelled before each new request of the matching kind.
		/// </summary>
		public static CancellationTokenSource SearchCts, RangeCts;

		public string GroupNo;
		private string keyword;
		/// <summary>
		/// Offset sent to the service for the next page: the count of rows already shown.
		/// </summary>
		private int currentIndex;
		/// <summary>
		/// Offset reached by unfiltered paging, restored when the search text is cleared.
		/// </summary>
		private int unfilteredIndex;
		/// <summary>
		/// Cart slot that EditProduct overwrites; set by the tap handler or by AddToCart when a
		/// match is found.
		/// </summary>
		private int indexToEdit;
		/// <summary>
		/// Set after the first retry on a new server address and never reset, so this page retries
		/// at most once.
		/// </summary>
		private bool isChecked;
		/// <summary>
		/// True while a page is loading, so the refresh handler does not start a full reload.
		/// </summary>
		private bool isRange;
		private bool isByName;
		public GroupProductsPage()
		{
			InitializeComponent();
		}

		public GroupProductsPage(Group group)
		{
			InitializeComponent();

			BindingContext = new ProductViewModel();

			Instance = this;
			Title = group.Group_Name;
			GroupNo = group.Group_No;

			// A name of "xxxxx" marks a row that is not opened. A product already in the cart,
			// matched by Item_No, opens in edit mode and records its cart index.
			ProductsListView.ItemTapped += (sender, e) =>
			{
				((ListView)sender).SelectedItem = null;
				var item = (Product)e.Item;
				if (item.Name.Equals("xxxxx"))
					return;
				for (var index = 0; index < MainPage.Cart.Count; index++)
				{
					if (MainPage.Cart[index].Item_No != item.Item_No) continue;
					indexToEdit = index;
					Navigation.PushAsync(new ProductDetailsPage(MainPage.Cart[index], this, true));
					return;
				}

				Navigation.PushAsync(new ProductDetailsPage(item, this, false));
			};

			// For example, with 20 rows shown, when row 19 appears currentIndex becomes 20 and the
			// next request starts at offset 20.
			ProductsListView.ItemAppearing += async (sender, item) =>
			{
				if (products == null)
					return;

				currentIndex = products.IndexOf((Product) item.Item);
				
				if (currentIndex == products.Count - 1)
				{
					currentIndex++;
					// During a name search the offset belongs to the search, so the unfiltered
					// resume point is left alone.
					if (!isByName)
						unfilteredIndex = currentIndex;
					// Set before the spinner starts so that RefreshView_Refreshing ignores this
					// refresh.
					isRange = true;
					Refresher.IsRefreshing = true;

					if (isByName)
						await GetProductsRangeByName(keyword);
					else
						await GetProductsRange();
				}
			};

			var productViewModel = BindingContext as BaseViewModel;
			productViewModel?.LoadCommand.Execute(null);
		}

		public async Task GetProductsRangeByName(string keyword)
		{
			this.keyword = keyword;
			// Taken before the request, because scrolling may change currentIndex while it runs.
			var isNewSearch = currentIndex == 0;
			if(SearchCts != null && !SearchCts.IsCancellationRequested)
				SearchCts.Cancel();
			
			if (!await App.IsConnected())
			{
				await this.DisplayAlert("تنبيه", App.errorMessage, "ok");
				return;
			}

			if (await ExecuteGetProductsRangeByName(keyword))
			{
				if (products == null)
				{
					products = new ObservableCollection<Product>();
					ProductsListView.ItemsSource = products;
				}

				// A new name search (from offset 0) replaces the list; its next pages are appended.
				if (isNewSearch)
					products.Clear();
				foreach (var p in rangeList)
					products.Add(p);
			}

			Refresher.IsRefreshing = false;
			isRange = false;

		}

		/// <summary>
		/// Returns true only when the service sent a page whose first item has no Msg. A "Tunnel
		/// ... not found" reply refreshes the activity list, and if the first activity's IP differs
		/// from the current server address, switches to it and retries once.
		/// </summary>
		private async Task<bool> ExecuteGetProductsRangeByName(string keyword)
		{
			rangeList = await services.GetGroupProductsByName(this.GroupNo, keyword, currentIndex);

			if (rangeList == null)
			{
				UserDialogs.Instance.Toast(new ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة")
					.SetDuration(800)
					.SetBackgroundColor(Color.FromHex("#F2AB53")));
				return false;
			}

			if (rangeList[0].Msg != null)
			{
				if (rangeList[0].Msg.Contains("Tunnel") && rangeList[0].Msg.Contains("not found"))
				{
					if (await services.UpdateActivities())
					{
						// An unchanged address means the system itself is unreachable, so the call
						// reports failure without retrying.
						if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
						{
							WebServices.SERVER_ADDRESS = App.activityList[0]._IP;

							if (isChecked)
							{
								await this.DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
								return false;
							}

							isChecked = true;
							return await ExecuteGetProductsRangeByName(keyword);
						}

						await this.DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
						return false;
					}

					UserDialogs.Instance.Toast(new ToastConfig("حدث خطأ أثناء التحديث")
						.SetDuration(800)
						.SetBackgroundColor(Color.FromHex("#F2AB53")));

					return false;
				}

				if (rangeList[0].Msg.Contains("نسخة غير مرخصة"))
				{
					await this.DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
					return false;
				}

				// Any other message fails without notice.
				return false;
			}

			return true;
		}

		public async Task GetProductsRange()
		{
			if(RangeCts != null && !RangeCts.IsCancellationRequested)
				RangeCts.Cancel();
			
			if (!await App.IsConnected())
			{
				await this.DisplayAlert("تنبيه", App.errorMessage, "ok");
				return;
			}

			// Unlike the name search, this always appends, because plain paging never starts over
			// from offset 0.
			if (await ExecuteGetProductsRange())
			{
				// unfilteredProducts is rebuilt as a full copy of products after each appended page.
				// SearchBar_OnTextChanged restores it when the search text is cleared.
				unfilteredProducts.Clear();

				foreach (var p in rangeList)
					products.Add(p);

				foreach (var s in products)
				{
					this.unfilteredProducts.Add(s);
				}
			}

			Refresher.IsRefreshing = false;
			isRange = false;
		}

		/// <summary>
		/// Same handling as ExecuteGetProductsRangeByName, but it requests the unfiltered page at
		/// currentIndex.
		/// </summary>
		private async Task<bool> ExecuteGetProductsRange()
		{
			rangeList = await services.GetGroupProducts(this.GroupNo, this.currentIndex);

			if (rangeList == null)
			{
				UserDialogs.Instance.Toast(new ToastConfig("حدث خطأ أثناء الاتصال بالمنظومة")
					.SetDuration(800)
					.SetBackgroundColor(Color.FromHex("#F2AB53")));
				return false;
			}

			if (rangeList[0].Msg != null)
			{
				if (rangeList[0].Msg.Contains("Tunnel") && rangeList[0].Msg.Contains("not found"))
				{
					if (await services.UpdateActivities())
					{
						if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
						{
							WebServices.SERVER_ADDRESS = App.activityList[0]._IP;

							if (isChecked)
							{
								await this.DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
									return false;
							}

							isChecked = true;
							return await ExecuteGetProductsRange();
						}

						await this.DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
						return false;
					}

					UserDialogs.Instance.Toast(new ToastConfig("حدث خطأ أثناء التحديث")
						.SetDuration(800)
						.SetBackgroundColor(Color.FromHex("#F2AB53")));

					return false;
				}

				if (rangeList[0].Msg.Contains("نسخة غير مرخصة"))
				{
					await this.DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
					return false;
				}

				return false;
			}

			return true;
		}

		private async void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			ProductsListView.BeginRefresh();

			// Resetting the offset makes the name search treat this as a new search and replace
			// the list.
			currentIndex = 0;

			var text = searchBar.Text;
			if (!text.Trim().Equals(""))
			{
				isByName = true;
				await GetProductsRangeByName(text);
			}
			else
			{
				// Empty text restores the saved unfiltered rows and their paging offset, so
				// scrolling continues the plain listing.
				products.Clear();

				foreach (var p in unfilteredProducts)
					products.Add(p);

				currentIndex = unfilteredIndex;

				ProductsListView.ItemsSource = products;

				isByName = false;
			}

			ProductsListView.EndRefresh();
		}

		private void GoBack(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		private void Cart_Clicked(object sender, EventArgs e)
		{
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
		/// Matches cart entries by Name and ChosenContainer, unlike the tap handler's Item_No
		/// match. A match opens that entry for editing instead of adding a duplicate.
		/// </summary>
		public void AddToCart(Product product)
		{
			for (var index = 0; index < MainPage.Cart.Count; index++)
			{
				if (MainPage.Cart[index].Name != product.Name || MainPage.Cart[index].ChosenContainer != product.ChosenContainer) continue;
				indexToEdit = index;
				Navigation.PushAsync(new ProductDetailsPage(MainPage.Cart[index], this, true));
				return;
			}

			MainPage.Cart.Add(product);

			UserDialogs.Instance.Toast(new ToastConfig("تمت اضافة الصنف")
				.SetDuration(800)
				.SetBackgroundColor(Color.FromHex("#F2AB53")));

			// Persisted before the tab badge is updated with the new count.
			SerializeList(MainPage.Cart);

			MainTabbedPage.CartInstance.SetBadgeText(MainPage.Cart.Count.ToString());
		}

		/// <summary>
		/// Relies on indexToEdit set by the last edit-mode navigation from this page.
		/// </summary>
		public void EditProduct(Product product)
		{
			MainPage.Cart[indexToEdit] = product;

			UserDialogs.Instance.Toast(new ToastConfig("تم تعديل الصنف")
				.SetDuration(800)
				.SetBackgroundColor(Color.FromHex("#F2AB53")));

			SerializeList(MainPage.Cart);
		}

		private void SerializeList(Object list)
		{
			// Ignoring reference loops lets object graphs with cycles serialize instead of
			// throwing; the JSON goes to Cart.txt through the platform's IFileService.
			var serializedContent = JsonConvert.SerializeObject(list, Formatting.None, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

			DependencyService.Get<IFileService>().WriteUserFile(serializedContent, "Cart.txt");
		}
		
		/// <summary>
		/// Stops the spinner and turns off pull-to-refresh, then pops the page if there are no
		/// products or the first one's Msg is "EMPTY".
		/// </summary>
		public void CheckRefresh()
		{
			if (Refresher.IsRefreshing)
			{
				Refresher.IsRefreshing = false;
				Refresher.IsEnabled = false;

				if (products == null)
				{
					DisplayAlert("تنبيه", "حدث خطأ", "ok");
					Navigation.PopAsync();
					return;
				}

				if (products.Count == 0)
				{
					DisplayAlert("تنبيه", "حدث خطأ", "ok");
					Navigation.PopAsync();
					return;
				}

				if (products[0].Msg == "EMPTY")
				{
					DisplayAlert("تنبيه", "لا يوجد اصناف في هذه المجموعة", "ok");
					Navigation.PopAsync();
				}
			}
		}

		/// <summary>
		/// Turns pull-to-refresh back on and starts the spinner, unless a refresh is already
		/// showing.
		/// </summary>
		public void StartRefresh()
		{
			if (!Refresher.IsRefreshing)
			{
				Refresher.IsEnabled = true;
				Refresher.IsRefreshing = true;
			}

		}

		private void RefreshView_Refreshing(object sender, EventArgs e)
		{
			if (isRange)
				return;

			var productViewModel = BindingContext as BaseViewModel;
			productViewModel?.LoadCommand.Execute(null);
		}
		
		/// <summary>
		/// Works like the text-changed handler, except that empty text only leaves search mode and
		/// does not restore the unfiltered rows.
		/// </summary>
		private async void searchBar_SearchButtonPressed(object sender, EventArgs e)
		{
			ProductsListView.BeginRefresh();

			currentIndex = 0;

			var text = searchBar.Text;
			if (!text.Trim().Equals(""))
			{
				isByName = true;
				await GetProductsRangeByName(text);
			}
			else
			{
				ProductsListView.ItemsSource = products;
				isByName = false;
			}
				

			ProductsListView.EndRefresh();
		}


	}
}
