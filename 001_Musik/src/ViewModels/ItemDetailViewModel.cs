/*
 * Holds a name, a description and an integer item id set from the ItemId query parameter; setting
 * ItemId only stores the value and loads nothing.
 */
using Xamarin.Forms;

namespace Musik.ViewModels
{
    using IxtaRo.ViewModels;

    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class ItemDetailViewModel : TelrovoBaseViewModel
    {
        private int itemId;
        private string name;
        private string description;

        /// <summary>
        /// Id and ItemId are separate values; the query parameter fills only ItemId.
        /// </summary>
        public int Id { get; set; }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public int ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;

            }
        }
        public ItemDetailViewModel()
        {
        }

    }
}
