using System.Linq;
using Musik.Helpers;
using Musik.Models;
using Xunit;

namespace Musik.Tests
{
    public class ModelRulesTests
    {
        /// <summary>
        /// Only PistesId is filled, with placeholder ids, because the format is counted from the
        /// ids and needs no stored piste.
        /// </summary>
        static Titre TitreOf(int pistes)
        {
            var titre = new Titre();
            for (int i = 0; i < pistes; i++)
                titre.PistesId.Add("p" + i);
            return titre;
        }

        /// <summary>
        /// Bounds traced from the cases: 0 gives empty, 1 gives Single, 2 to 3 Maxi-Single, 4 to 7
        /// EP, and 8 Album.
        /// </summary>
        [Theory]
        [InlineData(0, "")]
        [InlineData(1, Titre.Single)]
        [InlineData(2, Titre.MaxiSingle)]
        [InlineData(3, Titre.MaxiSingle)]
        [InlineData(4, Titre.EP)]
        [InlineData(7, Titre.EP)]
        [InlineData(8, Titre.Album)]
        public void FormatDuDisqueFollowsThePisteCount(int pistes, string format)
        {
            Assert.Equal(format, TitreOf(pistes).GetFormatDuDisque());
        }

        [Fact]
        public void FormatDuDisqueWithoutPistesIdIsAlbum()
        {
            // A null PistesId counts as Album, not as having no format.
            Assert.Equal(Titre.Album, new Titre { PistesId = null }.GetFormatDuDisque());
        }

        /// <summary>
        /// The marks come first, ℗ for an owner and © for a label, then a space, then the owner
        /// followed by a slash, then the label. (A, null) gives ℗ A / and (null, null) leaves only
        /// the space.
        /// </summary>
        [Theory]
        [InlineData("A", "B", "℗© A / B")]
        [InlineData(null, "B", "© B")]
        [InlineData("A", null, "℗ A / ")]
        [InlineData(null, null, " ")]
        public void CopyrightsJoinOwnerAndLabel(string owner, string label, string expected)
        {
            Assert.Equal(expected, new Titre { Owner = owner, MaisonDeDisque = label }.GetCopyrights());
        }

        [Fact]
        public void TitreAddKeepsEachPisteOnceAndTakesTheFirstCover()
        {
            var titre = new Titre();
            var first = new Piste { ImageUrl = "first.jpg" };
            var second = new Piste { ImageUrl = "second.jpg" };

            // Adding the same piste twice still returns true but keeps it once. The cover comes
            // from the first piste, and GetTitresAndDuration counts 2 titres.
            Assert.True(titre.Add(first));
            Assert.True(titre.Add(first));
            Assert.True(titre.Add(second));

            Assert.Equal(new[] { first, second }, titre.GetPistes());
            Assert.Equal(new[] { first.Id, second.Id }, titre.PistesId);
            Assert.Equal("first.jpg", titre.ImageUrl);
            Assert.Equal("2 titres", titre.GetTitresAndDuration());

            // Delete removes the piste from both GetPistes and PistesId.
            Assert.True(titre.Delete(first));
            Assert.Equal(new[] { second }, titre.GetPistes());
            Assert.Equal(new[] { second.Id }, titre.PistesId);
        }

        [Fact]
        public void TitreContributionsAreKeptOnce()
        {
            var titre = new Titre();
            var contribution = new Contribution { ArtisteId = "a", TypeContribution = Contribution.Principal };
            // A contribution added twice is kept once.
            titre.Add(contribution);
            titre.Add(contribution);
            Assert.Single(titre.Contributions);
            titre.Delete(contribution);
            Assert.Empty(titre.Contributions);
        }

        [Fact]
        public void GenreSousGenresBehaveAsASet()
        {
            var genre = new Genre();
            // Add and Delete return true even for a duplicate or an absent name, and names keep
            // their first-seen order; once SousGenres is null, both return false.
            Assert.True(genre.Add("Rumba"));
            Assert.True(genre.Add("Rumba"));
            Assert.True(genre.Add("Ndombolo"));
            Assert.Equal(new[] { "Rumba", "Ndombolo" }, genre.SousGenres);
            Assert.True(genre.Delete("Rumba"));
            Assert.True(genre.Delete("Absent"));
            Assert.Equal(new[] { "Ndombolo" }, genre.SousGenres);

            genre.SousGenres = null;
            Assert.False(genre.Add("Rumba"));
            Assert.False(genre.Delete("Rumba"));
        }

        [Fact]
        public void RapportVenteGroupsByShopReleaseAndTrack()
        {
            var rapport = new RapportVente();
            // Lines are grouped by shop, then release, then track, each level in order of first
            // appearance. The first shop's R1 holds T1 and T2 although T1 was imported twice.
            rapport.Import(new SalesLine { Shop = "Spotify", ReleaseTitle = "R1", TrackTitle = "T1" });
            rapport.Import(new SalesLine { Shop = "Deezer", ReleaseTitle = "R1", TrackTitle = "T1" });
            rapport.Import(new SalesLine { Shop = "Spotify", ReleaseTitle = "R1", TrackTitle = "T1" });
            rapport.Import(new SalesLine { Shop = "Spotify", ReleaseTitle = "R1", TrackTitle = "T2" });
            rapport.Import(new SalesLine { Shop = "Spotify", ReleaseTitle = "R2", TrackTitle = "T3" });

            Assert.Equal(new[] { "Spotify", "Deezer" }, rapport.RapportShopList.Select(s => s.Shop));
            var spotify = rapport.RapportShopList[0];
            Assert.Equal(new[] { "R1", "R2" }, spotify.RapportTitreList.Select(t => t.Titre));
            Assert.Equal(new[] { "T1", "T2" }, spotify.RapportTitreList[0].RapportPisteList.Select(p => p.Piste));
            Assert.Single(rapport.RapportShopList[1].RapportTitreList);
        }

        [Fact]
        public void CountryLocatorTranslatesKnownCodesOnly()
        {
            // Known codes give a country name, while an unknown code such as DE comes back
            // unchanged.
            Assert.Equal("République du Congo", CountryLocator.Translate("CG"));
            Assert.Equal("France", CountryLocator.Translate("FR"));
            Assert.Equal("DE", CountryLocator.Translate("DE"));
        }
    }
}
