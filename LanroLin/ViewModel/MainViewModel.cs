/*
 * Loads the main page's data. It starts the page refresh and shows busy placeholder commercials,
 * products and groups. It then fetches the groups on a pool thread and, after they arrive, starts
 * loading the products of the first group. GetProducts is async void, so that product fetch is not
 * awaited, and products may arrive after IsBusy is cleared. Once the commercials arrive, it ends
 * the refresh, gives the commercials to the page and starts the page's timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using LanroLin.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace LanroLin.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        ObservableCollection<Product> productsItems;
        List<Group> groupsItems;
        List<Commercial> commercialsItems;

        public ObservableCollection<Product> ProductItems
        {
            get { return productsItems; }
            set { SetProperty(ref productsItems, value,nameof(ProductItems)); }
        }

        public List<Group> GroupItems
        {
            get { return groupsItems; }
            set { SetProperty(ref groupsItems, value); }
        }

        public List<Commercial> CommercialItems
        {
            get { return commercialsItems; }
            set { SetProperty(ref commercialsItems, value); }
        }

        protected override async void OnLoadCommandExecute()
        {
            //page is loading content
            MainPage.Instance.StartRefresh();

            string placeholder = "xxxxx";

            //List for list view
            CommercialItems = new List<Commercial>
            {
                new Commercial {Discription = placeholder , IsBusy = true},
                new Commercial {Discription = placeholder , IsBusy = true},
                new Commercial {Discription = placeholder , IsBusy = true}
            };

            ProductItems = new ObservableCollection<Product>
            {
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true},
                new Product { Name = placeholder , IsBusy = true}
            };

            GroupItems = new List<Group>
            {
                new Group {Group_Name = placeholder , IsBusy = true},
                new Group {Group_Name = placeholder , IsBusy = true},
                new Group {Group_Name = placeholder , IsBusy = true},
                new Group {Group_Name = placeholder , IsBusy = true},
                new Group {Group_Name = placeholder , IsBusy = true},
                new Group {Group_Name = placeholder , IsBusy = true}
            };

            IsBusy = true;
           

            //Get group with products

            await Task.Run(async () =>
            {
                // Task.Run unwraps the async lambda, so the continuation below runs only after the
                // group list has been assigned.
                return GroupItems = await new WebServices().GetGroups(0);
            }).ContinueWith(x =>
            {
                // Reads the first group's number. With a null or empty group list this line
                // throws, the continuation task faults, and the await above rethrows it. A status
                // reply such as EMPTY is a one-item list, so its placeholder group is used.
                GetProducts(GroupItems[0].Group_No);
            });

            // Commercials are fetched only after the group step finishes; they are not loaded in
            // parallel.
            CommercialItems = await new WebServices().GetCommercials();

            IsBusy = false;
            MainPage.Instance.CheckRefresh();

            // The page receives the fetched list, which is null if the request threw, before its
            // timer is started.
            MainPage.Instance.commercials = CommercialItems;
            MainPage.Instance.StartTimer();
        }

        /// <summary>
        /// Callers cannot await this method; ProductItems is replaced whenever the request
        /// completes, and it becomes null if the request threw.
        /// </summary>
        private async void GetProducts(string number)
        {
            ProductItems = await new WebServices().GetGroupProducts(number, 0);
        }
    }
}
