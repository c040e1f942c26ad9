using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace LanroLin.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isBusy;

        public BaseViewModel()
        {
            LoadCommand = new Command(OnLoadCommandExecute);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Command LoadCommand { get; }

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        /// <summary>
        /// Loads the page's content; each view model fills it in.
        /// </summary>
        protected virtual void OnLoadCommandExecute()
        {
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
