/*
 * Each class here wraps a single settable key property. PrimaryKey holds a non-nullable int,
 * PrimaryStrKey holds a string, and every other class holds a nullable int under its own property
 * name, so each type carries exactly one identifier and nothing else.
 */
namespace MusikH
{
    public class PrimaryKey
    {
        /// <summary>
        /// A plain int, so an instance that is never set reads 0 and has no separate unset state.
        /// </summary>
        public int ID { get; set; }
    }

    public class PrimaryKeyArtiste
    {
        /// <summary>
        /// Nullable, so null marks an absent value instead of 0.
        /// </summary>
        public int? ID_Artiste { get; set; }
    }

    public class PrimaryKeySortie
    {
        public int? ID_Sortie { get; set; }
    }

    public class PrimaryKeyPiste
    {
        public int? ID_Piste { get; set; }
    }
    public class PrimaryKeyVideo
    {
        public int? ID_Video { get; set; }
    }

    public class PrimaryKeyImage
    {
        public int? ID_Image { get; set; }
    }

    public class PrimaryKeyContribution
    {
        public int? ID_Contribution { get; set; }
    }

    public class PrimaryStrKey
    {
        /// <summary>
        /// Defaults to null until assigned.
        /// </summary>
        public string spoturi { get; set; }
    }

    public class PrimaryKeyCategoryArtist
    {
        public int? Id_CategoryArtist { get; set; }
    }

    public class PrimaryKeyGenreArtist
    {
        public int? Id_GenreArtist { get; set; }
    }

    public class PrimaryKeyCategoryRelease
    {
        public int? Id_CategoryRelease { get; set; }
    }

    public class PrimaryKeyGenreRelease
    {
        public int? Id_GenreRelease { get; set; }
    }

    public class PrimaryKeyGenreTrack
    {
        public int? Id_GenreTrack { get; set; }
    }

    public class PrimaryKeyCategoryTrack
    {
        public int? Id_CategoryTrack { get; set; }
    }

    public class PrimaryKeyCategoryVideo
    {
        public int? Id_CategoryVideo { get; set; }
    }

    public class PrimaryKeyGenreVideo
    {
        public int? Id_GenreVideo { get; set; }
    }
}
