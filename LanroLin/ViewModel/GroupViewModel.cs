/*
 * Loads the product groups for the groups page. On load it starts the page refresh and shows six
 * busy placeholder groups while the request runs. It then fetches the groups from the server,
 * gives the result to the page's groupsList and ends the refresh.
 */
using LanroLin.Model;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroLin.ViewModel
{
    public class GroupViewModel : BaseViewModel
    {
        List<Group> groupsItems;

        public List<Group> GroupItems
        {
            get { return groupsItems; }
            set { SetProperty(ref groupsItems, value); }
        }

        protected override async void OnLoadCommandExecute()
        {
            GroupsPage.Instance.StartRefresh();

            string placeholder = "xxxxx";

            //List for list view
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

            // GetGroups returns null when the request throws. In that case both GroupItems and the
            // page's groupsList become null; a status reply such as EMPTY arrives as a one-item
            // list instead.
            GroupItems = await new WebServices().GetGroups(0);

            //bind the grouplist in groupview to contain all the groups
            GroupsPage.Instance.groupsList = groupsItems;

            IsBusy = false;
            GroupsPage.Instance.CheckRefresh();
        }
    }
}
