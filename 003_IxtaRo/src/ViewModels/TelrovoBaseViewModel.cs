/*
 * Common base for the view models. It raises PropertyChanged through SetProperty, holds the shared
 * IsBusy and Title properties, resolves the data store from DependencyService and shows alerts on
 * the main page. Bindable setters go through SetProperty, so bindings hear only real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

using IxtaRo.Services;
using IxtaRo.Models;


namespace IxtaRo.ViewModels
{
    public class TelrovoBaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved on every access rather than cached; subclasses cast it to TelrovoDataStore.
        /// </summary>
        public ITelrovoDataStore<TelrovoItem> DataStore => DependencyService.Get<ITelrovoDataStore<TelrovoItem>>();
        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// Returns false and raises nothing when the value equals the stored one under the type's
        /// default comparer. Otherwise it stores the value, runs onChanged, raises PropertyChanged
        /// with the caller's member name and returns true.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null) return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Shows an OK-only alert on Application.Current.MainPage, so a main page must already be
        /// set.
        /// </summary>
        public virtual async Task DisplayAlertAsync(string message) =>
            await Application.Current.MainPage.DisplayAlert("Wilkaï", message, "OK");


        public virtual void OnDisappearing() { }
        public virtual void OnAppearing() { }
    }
}
