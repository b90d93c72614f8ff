/*
 * Computes sales figures for five reporting periods, and lets the user import sales and dispatch
 * royalties. The constructor fills _dates with a start/end pair and a label for each period, all
 * taken from the current time. Two picker indexes select a pair: OnSelectDateChanged sums
 * streaming amounts and stream counts into a summary text, and OnSelectDateMargeChanged sums
 * margin journal amounts. OnDispatchRoyalty asks for confirmation through the page, then sends the
 * streaming picker's range to the store, and OnAddCsvFile imports a picked CSV file.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Musik.Models;
using Musik.Services;
using Musik.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using IxtaRo.Models;
using IxtaRo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    class SalesViewModel : MusikBaseViewModel
    {
        /// <summary>
        /// Holds start/end pairs for each period choice. Index i uses _dates[2i] and _dates[2i+1],
        /// in the same order as the labels in _dateLabels.
        /// </summary>
        private DateTime[] _dates = new DateTime[10];
        /// <summary>
        /// The page is kept so OnDispatchRoyalty can show its confirmation dialog.
        /// </summary>
        private Views.SalesPage _page;
        ObservableCollection<RapportVente> _RapportVentes = new ObservableCollection<RapportVente>();
        /// <summary>
        /// Picker labels, one per _dates pair. The constructor replaces each entry with a label
        /// that also shows the computed range.
        /// </summary>
        List<string> _dateLabels = new List<string>{"7 derniers jours",
                                               "Le mois en cours",
                                               "Le mois précédent",
                                               "Les 6 derniers mois",
                                               "L'année écoulé"};
        int _DateStreamingIndex;
        int _DateMargeIndex;
        string _StreamingAmountTotal;
        string _StreamingCount;
        string _MargeAmountTotal;
        public SalesViewModel(Views.SalesPage page)
        {
            Title = "Analyse des ventes";
            _page = page;

            DateTime CurrentDateTime = DateTime.Now;
            DateTime date;
            string datestr = null;
            // Early in the month, the 7-day window is cut at the 1st: on the 3rd it reads "3
            // derniers jours" starting from the 1st. Otherwise it starts 6 days back, so the 20th
            // gives the 14th to the 20th, seven days inclusive. Starts are at midnight and ends
            // are at the current time.
            if (CurrentDateTime.Day < 7)
            {
                datestr = CurrentDateTime.Day.ToString() + " derniers jours [ ";
                date = new DateTime(CurrentDateTime.Year, CurrentDateTime.Month, 1);
            }
            else
            {
                datestr = "7 derniers jours [ ";
                date = new DateTime(CurrentDateTime.Year, CurrentDateTime.Month, CurrentDateTime.Day-7+1);
            }
            datestr = datestr + date.ToShortDateString() + " - " + CurrentDateTime.ToShortDateString() + " ]";
            _dates[0] = date;
            _dates[1] = CurrentDateTime;
            _dateLabels[0] = datestr;

            date = new DateTime(CurrentDateTime.Year, CurrentDateTime.Month, 1);
            string datestr2 = "Le mois en cours [ ";
            datestr2 = datestr2 + date.ToShortDateString() + " - " + CurrentDateTime.ToShortDateString() + " ]";
            _dates[2] = date;
            _dates[3] = CurrentDateTime;
            _dateLabels[1] = datestr2;

            int[] daysInMonth = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            DateTime dernierJourDuMoisPrecedent;
            var anneeMoisPrecedent = CurrentDateTime.Year;
            // This is the previous month as 1–12, with January wrapping back to December of the
            // previous year. daysInMonth is indexed with moisPrecedent - 1.
            var moisPrecedent = CurrentDateTime.Month - 1;
            if (moisPrecedent < 1)
            {
                anneeMoisPrecedent = anneeMoisPrecedent - 1;
                moisPrecedent = 12;
            }
            // February gets 28 days when the year is not divisible by 4, so 2023 gives 28 and 2024
            // keeps 29.
            if ((anneeMoisPrecedent % 4) != 0)
            {
                daysInMonth[1] = 28;
            }
            var nombredejourdumois = daysInMonth[moisPrecedent - 1];
            date = new DateTime(anneeMoisPrecedent, moisPrecedent, 1);
            // The period ends at the end of the last day of the previous month.
            dernierJourDuMoisPrecedent = new DateTime(anneeMoisPrecedent, moisPrecedent, nombredejourdumois);
            string datestr3 = "Le mois précédent [ ";
            datestr3 = datestr3 + date.ToShortDateString() + " - " + dernierJourDuMoisPrecedent.ToShortDateString() + " ]";
            _dates[4] = date;
            // Adding a day and removing one tick gives the last tick of that day, such as 28
            // February 23:59:59.9999999, so the range covers the whole last day.
            _dates[5] = dernierJourDuMoisPrecedent.AddDays(1).AddTicks(-1);
            _dateLabels[2] = datestr3;

            // Goes back 152 days, then snaps to the 1st of that month. From 15 July this lands on
            // 13 February, so the range starts on 1 February.
            TimeSpan timeSpan = new TimeSpan(152, 0, 0, 0);
            date = CurrentDateTime - timeSpan;
            date = new DateTime(date.Year, date.Month, 1);
            string datestr4 = "Les 6 derniers mois [ ";
            datestr4 = datestr4 + date.ToShortDateString() + " - " + CurrentDateTime.ToShortDateString() + " ]";

            _dates[6] = date;
            _dates[7] = CurrentDateTime;
            _dateLabels[3] = datestr4;

            // Goes back 335 days, then snaps to the 1st. From 15 July this lands on 14 August of
            // the previous year, so the range starts on 1 August.
            TimeSpan timeSpan2 = new TimeSpan(335, 0, 0, 0);
            date = CurrentDateTime - timeSpan2;
            date = new DateTime(date.Year, date.Month, 1);
            string datestr5 = "L'année écoulée [ ";
            datestr5 = datestr5 + date.ToShortDateString() + " - " + CurrentDateTime.ToShortDateString() + " ]";
            _dates[8] = date;
            _dates[9] = CurrentDateTime;
            _dateLabels[4] = datestr5;

            // Both pickers start on the 7-day period, and the summary texts stay empty until a
            // selection handler runs.
            DateStreamingIndex = 0;
            DateMargeIndex = 0;
            StreamingAmountTotal = "";
            AddCsvFileCommand = new Command(OnAddCsvFile);
            DispatchRoyaltyCommand = new Command(OnDispatchRoyalty);
        }

        public ObservableCollection<RapportVente> RapportVentes
        { get => _RapportVentes; set => SetProperty(ref _RapportVentes, value); }

        public List<string> Dates
        { get => _dateLabels; set => SetProperty(ref _dateLabels, value); }

        public int DateStreamingIndex
        { get => _DateStreamingIndex; set => SetProperty(ref _DateStreamingIndex, value); }
        public int DateMargeIndex
        { get => _DateMargeIndex; set => SetProperty(ref _DateMargeIndex, value); }
        public string StreamingAmountTotal
        { get => _StreamingAmountTotal; set => SetProperty(ref _StreamingAmountTotal, value); }

        public string StreamingCount
        { get => _StreamingCount; set => SetProperty(ref _StreamingCount, value); }
        public string MargeAmountTotal
        { get => _MargeAmountTotal; set => SetProperty(ref _MargeAmountTotal, value); }

        public Command AddCsvFileCommand { get; set; }
        public Command SelectDateChangedCmd { get; set; }
        public Command DispatchRoyaltyCommand { get; set; }

        public async void OnDispatchRoyalty()
        {
            var ds = (MockDataStore)DataStore;
            bool answer = await _page.DisplayAlert("Avertissement", "Souhaitez-vous vraiment dispatcher les royalties pour la période concernée ?", "Oui", "Non");
            if (answer)
            {
                IsBusy = true;
                // Uses the streaming picker's range, not the margin picker's.
                await ds.DispatchRoyalties(_dates[DateStreamingIndex*2], _dates[DateStreamingIndex*2+1]);
                IsBusy = false;
            }
        }

        public async void OnSelectDateChanged(int index)
        {
            var ds = (MockDataStore)DataStore;
            List<StreamingAmount> lsa = null;
            int NombreStreams = 0;
            TimeSpan timeperiod=default;
            // Each case reads the matching _dates pair. An index outside 0–4 leaves lsa null and
            // the summary unchanged.
            switch (index)
            {
                case 0:
                    lsa = await ds.GetStreamingAmounts(_dates[0], _dates[1]);
                    NombreStreams = await ds.GetStreamsCount(_dates[0], _dates[1]);
                    timeperiod = _dates[1] - _dates[0];
                    break;
                case 1:
                    lsa = await ds.GetStreamingAmounts(_dates[2], _dates[3]);
                    NombreStreams = await ds.GetStreamsCount(_dates[2], _dates[3]);
                    timeperiod = _dates[3] - _dates[2];
                    break;
                case 2:
                    lsa = await ds.GetStreamingAmounts(_dates[4], _dates[5]);
                    NombreStreams = await ds.GetStreamsCount(_dates[4], _dates[5]);
                    timeperiod = _dates[5] - _dates[4];
                    break;
                case 3:
                    lsa = await ds.GetStreamingAmounts(_dates[6], _dates[7]);
                    NombreStreams = await ds.GetStreamsCount(_dates[6], _dates[7]);
                    timeperiod = _dates[7] - _dates[6];
                    break;
                case 4:
                    lsa = await ds.GetStreamingAmounts(_dates[8], _dates[9]);
                    NombreStreams = await ds.GetStreamsCount(_dates[8], _dates[9]);
                    timeperiod = _dates[9] - _dates[8];
                    break;
                default:
                    break;
            }
            if (lsa != null)
            {
                double montant = 0;
                foreach (StreamingAmount sa in lsa)
                {
                    montant = montant + sa.Amount;
                }
                // Average cost is the total divided by the stream count, and the daily rate
                // divides streams by whole days plus one. For the 7-day period the span is 6 days
                // and some hours, so Days is 6, and 140 streams give 20.00 per day. With no
                // streams, both averages are shown as undetermined.
                if (NombreStreams != 0)
                {
                    StreamingAmountTotal = "Montant collecté : " + montant.ToString() + " XAF" +
                        "\nCoût moyen du stream : " + String.Format("{0:#.00} XAF", (montant / NombreStreams)) +
                        "\nNombre de streams par jour : " + String.Format("{0:#.00} streams", ((double)NombreStreams / (timeperiod.Days + 1))) +
                        "\nNombre de streams total : " + NombreStreams.ToString();
                }
                else
                {
                    StreamingAmountTotal = "Montant collecté : " + montant.ToString() + " XAF" +
                        "\nCoût moyen du stream : indéterminé pour le moment" + 
                        "\nNombre de streams total : indéterminé pour le moment";

                }
            }

        }
        public async void OnSelectDateMargeChanged(int index)
        {
            var ds = (MockDataStore)DataStore;
            List<Journal> journaux = null;
            // Same index-to-range mapping as the streaming figures; an unknown index leaves the
            // margin text unchanged.
            switch (index)
            {
                case 0:
                    journaux = await ds.GetMargeAmounts(_dates[0], _dates[1]);
                    break;
                case 1:
                    journaux = await ds.GetMargeAmounts(_dates[2], _dates[3]);
                    break;
                case 2:
                    journaux = await ds.GetMargeAmounts(_dates[4], _dates[5]);
                    break;
                case 3:
                    journaux = await ds.GetMargeAmounts(_dates[6], _dates[7]);
                    break;
                case 4:
                    journaux = await ds.GetMargeAmounts(_dates[8], _dates[9]);
                    break;
                default:
                    break;
            }
            if (journaux != null)
            {
                double montant = 0;
                foreach (Journal journal in journaux)
                {
                    montant = montant + journal.Amount;
                }
                // The margin text is the plain sum of every journal amount returned for the range.
                MargeAmountTotal = "Marge cumulée : " + String.Format("{0:#.00} XAF", montant) + "\n";
            }

        }
        protected async void OnAddCsvFile()
        {
            var ds = (MockDataStore)DataStore;
            try
            {
                // PickAsync returns null when the user cancels, and the method then does nothing.
                var file = await FilePicker.PickAsync();
                if (file == null)
                    return;

                // A false result from the import shows an alert. Any exception while picking or
                // importing is written to the console.
                if (!await ds.ImportVentesCSV(file.FullPath))
                    await DisplayAlertAsync("Il y a eu un problème pendant l'import des ventes");

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception choosing file: " + e.ToString());
                return;
            }
        }
    }
}
