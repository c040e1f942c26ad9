/*
 * Loads the products of the group chosen on the group products page. It starts the page refresh
 * and shows six busy placeholders while it fetches the first batch (index 0) for the page's
 * GroupNo. It then copies the result into the page's unfilteredProducts, sets the page's products
 * and ends the refresh.
 */
using LanroLin.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace LanroLin.ViewModel
{
    public class ProductViewModel : BaseViewModel
    {
        ObservableCollection<Product> productItems;

        public ObservableCollection<Product> ProductItems
        {
            get { return productItems; }
            set { SetProperty(ref productItems, value); }
        }

        protected override async void OnLoadCommandExecute()
        {
            //loading page state
            GroupProductsPage.Instance.StartRefresh();

            string placeholder = "xxxxx";

            //List for list view
            ProductItems = new ObservableCollection<Product>
            {
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true}
            };

            IsBusy = true;

            ProductItems = await new WebServices().GetGroupProducts(GroupProductsPage.Instance.GroupNo, 0);

            // The unfiltered copy is cleared and refilled only when at least one item came back;
            // on null or an empty collection, the previous contents stay. A status reply such as
            // EMPTY is a one-item list, so it is copied like a product.
            if (productItems!=null &&  productItems.Count > 0)
            {
                GroupProductsPage.Instance.unfilteredProducts.Clear();
                foreach(Product product in productItems)
                {
                    GroupProductsPage.Instance.unfilteredProducts.Add(product);
                }
            }

            // The page gets the same collection reference as ProductItems, which may be null.
            GroupProductsPage.Instance.products = productItems;

            IsBusy = false;
            GroupProductsPage.Instance.CheckRefresh();
        }
    }
}
