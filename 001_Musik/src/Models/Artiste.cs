/*
 * Models an artist that owns a list of Titre releases and a local liked flag, and searches across
 * those releases for song URLs and tracks. GetSongsUrl and GetPisteBySongUrl delegate to each
 * Titre in list order, so the first release holding a match wins.
 */
using System;
using System.Collections.Generic;
using IxtaRo.Models;

namespace Musik.Models
{
    public class Artiste : TelrovoItem
    {
        private List<Titre> _titres;
        private bool bCoeur;

        public List<Titre> GetTitres()
        {
            return _titres;
        }

        public void SetCoeur(bool ok)
        {
            bCoeur = ok;
        }

        public bool GetCoeur()
        {
            return bCoeur;
        }

        public const string DefaultImageUrl = "artistedefault.png";

        public Artiste()
        {
			_titres = new List<Titre>();
		}

        public string ISNI { get; set; }

        public string NombreDeTitres()
        {
            return "Nombre de titres : " + _titres.Count;
        }

        /// <summary>
        /// Falls back to the bundled default image when no image URL is set, so null or "" gives
        /// artistedefault.png.
        /// </summary>
        public override string GetFaultImageUrl()
        {
            if (String.IsNullOrEmpty(_imageUrl))
            {
                return DefaultImageUrl;
            }
            else
            {
                return _imageUrl;
            }
        }

        public void Add(Titre titre)
        {
            GetTitres().Add(titre);
        }

        public List<string> GetSongsUrl()
		{
			List<string> songsUrl = new List<string>();

			foreach (var t in _titres)
			{
				songsUrl.AddRange(t.GetSongsUrl());
			}

			return songsUrl;
		}

        /// <summary>
        /// Returns the first match across releases and ties the track to the release it came from;
        /// null when no release holds it.
        /// </summary>
        public Piste GetPisteBySongUrl(string url)
        {
			foreach (Titre t in _titres)
			{
                Piste p = t.GetPisteBySongUrl(url);
                if (p != null)
                {
                    p.SetCurrentTitre(t);
                    return p;
                }
			}

			return null;
		}
    }
}
