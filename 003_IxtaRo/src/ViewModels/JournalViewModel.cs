/*
 * Loads the current user's journal entries while the view model is constructed and exposes them
 * with a list height of 36 units per entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxtaRo.Models;
using IxtaRo.Services;
using Xamarin.Forms;

namespace IxtaRo.ViewModels
{
    public class JournalViewModel : TelrovoBaseViewModel
    {
        public JournalViewModel()
        {
            var ds = (TelrovoDataStore)DataStore;
            Title = "Détails de votre journal";
            // The load runs on a pool thread, and Wait blocks the constructor until it ends; a
            // failure surfaces as an AggregateException from Wait.
            var loadTask = Task.Run(async () => { return await ds.GetJournals(TelrovoDataStore.CurrentUser); });
            loadTask.Wait();
            var journals = loadTask.Result;
            if (journals != null)
            {
                JournalList = journals;
                // For example, 12 journals give a height of 432. A null result leaves JournalList
                // null and the height at 0.
                JournalListHeight = journals.Count * 36;                
            }            
        }
        
        List<Journal> _JournalList;

        public List<Journal> JournalList
        {
            get { return _JournalList; }
            set { SetProperty(ref _JournalList, value); }
        }

        int _JournalListHeight;

        public int JournalListHeight
        {
            get { return _JournalListHeight; }
            set { SetProperty(ref _JournalListHeight, value); }
        }

    }
}
