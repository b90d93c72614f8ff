using System.Collections.Generic;
using System.Threading.Tasks;
using MusikH;
using Xamarin.Forms;

namespace Musik.Services
{
    /// <summary>
    /// Thin async pass-through to App.SQLiteDb_; every method awaits the matching database call
    /// with the same argument and adds no caching, filtering or error handling.
    /// </summary>
    public class LocalDataService
    {
        public LocalDataService()
        {
        }

        /// <summary>
        /// The TypeContribution_IdElementType_* family differ only by which element kind the types
        /// are looked up for; the argument is the element type identifier, passed through
        /// unchanged.
        /// </summary>
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Delegation(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Delegation(_IdElementType);
        }
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Artist(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Artist(_IdElementType);
        }
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Sortie(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Sortie(_IdElementType);
        }
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Piste(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Piste(_IdElementType);
        }
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Label(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Label(_IdElementType);
        }
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Contribution(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Contribution(_IdElementType);
        }
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Image(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Image(_IdElementType);
        }
        public async Task<List<ContributionTypeContribution>>
            TypeContribution_IdElementType_Video(int _IdElementType)
        {
            return await App.SQLiteDb_.TypeContribution_IdElementType_Video(_IdElementType);
        }
        /// <summary>
        /// Projet and Members read the same artist-project relation from opposite sides.
        /// </summary>
        public async Task<List<ArtistProjetArtist>> Artist_ProjetArtist_Projet(int _Id)
        {
            return await App.SQLiteDb_.Artist_ProjetArtist_Projet(_Id);
        }
        public async Task<List<ArtistProjetArtist>> Artist_ProjetArtist_Members(int _Id)
        {
            return await App.SQLiteDb_.Artist_ProjetArtist_Members(_Id);
        }

        /// <summary>
        /// Returns the artist-project row type, not a delegation-specific type.
        /// </summary>
        public async Task<List<ArtistProjetArtist>> Delegation_DelegationArtist(int _Id)
        {
            return await App.SQLiteDb_.Delegation_DelegationArtist(_Id);
        }

        /// <summary>
        /// Despite the plural name, the argument is one artist identifier and the result lists that
        /// artist's release links.
        /// </summary>
        public async Task<List<ArtistSortieArtist>> Artist_SortieArtist_Sorties(int _Id)
        {
            return await App.SQLiteDb_.Artist_SortieArtist_Sorties(_Id);
        }

        /// <summary>
        /// Named "Sorties" but returns artist-track link rows.
        /// </summary>
        public async Task<List<ArtistPisteArtist>> Artist_PisteArtist_Sorties(int _Id)
        {
            return await App.SQLiteDb_.Artist_PisteArtist_Sorties(_Id);
        }

        /// <summary>
        /// Tracks belonging to the release with this identifier.
        /// </summary>
        public async Task<List<SortiePisteSortie>> Sortie_PisteSortie_Sortie(int _ID)
        {
            return await App.SQLiteDb_.Sortie_PisteSortie_Sortie(_ID);
        }

        public async Task<List<SortieArtistSortie>> Sortie_ArtistSortie_Sortie(int _ID)
        {
            return await App.SQLiteDb_.Sortie_ArtistSortie_Sortie(_ID);
        }

        public async Task<List<PisteArtistPiste>> Piste_ArtistPiste_Piste(int _ID)
        {
            return await App.SQLiteDb_.Piste_ArtistPiste_Piste(_ID);
        }
        
        /// <summary>
        /// The Image/Video methods return link rows for one artist, release or track; an empty list
        /// means none are attached.
        /// </summary>
        public async Task<List<ImageArtist>> Artist_ImageArtist_Image(int _ID)
        {
            return await App.SQLiteDb_.Artist_ImageArtist_Image(_ID);
        }
        
        public async Task<List<ImageSortie>> Sortie_ImageSortie_Image(int _ID)
        {
            return await App.SQLiteDb_.Sortie_ImageSortie_Image(_ID);
        }
        
        public async Task<List<ImagePiste>> Piste_ImagePiste_Image(int _ID)
        {
            return await App.SQLiteDb_.Piste_ImagePiste_Image(_ID);
        }
        
        public async Task<List<VideoArtist>> Artist_VideoArtist_Video(int _ID)
        {
            return await App.SQLiteDb_.Artist_VideoArtist_Video(_ID);
        }
        
        public async Task<List<VideoSortie>> Sortie_VideoSortie_Video(int _ID)
        {
            return await App.SQLiteDb_.Sortie_VideoSortie_Video(_ID);
        }
        
        public async Task<List<VideoPiste>> Piste_VideoPiste_Video(int _ID)
        {
            return await App.SQLiteDb_.Piste_VideoPiste_Video(_ID);
        }
    }
}
