/*
 * Models a release that holds its tracks two ways: the in-memory Piste objects in a private list
 * and their ids in PistesId, which is the part Newtonsoft serializes since the private list is
 * not. Add and Delete keep both in step, and Add also fills an empty cover image from the first
 * track. The format label is derived from the id count, while GetTitresAndDuration counts the
 * loaded objects. Lookup methods return a track and point it back at this release through
 * SetCurrentTitre, and GetSongsUrl rewrites each track URL for playback, with a check for older
 * Android devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxtaRo.Models;
using IxtaRo.Services;
using Firebase.Database;
using Firebase.Database.Query;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace Musik.Models
{
    public class Titre : TelrovoItem
    {
        private List<Piste> _pistes = new List<Piste>();
        private bool bCoeur;

        [JsonIgnore]
        public int Streams { get; set; }
       
        public List<Piste> GetPistes()
        {
            return _pistes;
        }

        public void SetCoeur(bool ok)
        {
            bCoeur = ok;
        }

        public bool GetCoeur()
        {
            return bCoeur;
        }

        public DateTime DateOfRelease { get; set; }
        public string MaisonDeDisque{ get; set; }
        public string VersionName { get; set; }
        public string Owner { get; set; }
        public string GenreName { get; set; }
        public string SousGenreName { get; set; }
        public List<string> ArtistesId { get; set; }
        public const string Single = "Single";
        public const string MaxiSingle = "Maxi-Single";
        public const string EP = "EP";
        public const string Album = "Album";
        public String BarCode { get; set; }
        public List<string> PistesId { get; set; }
        public List<Contribution> Contributions { get; set; }
        public bool OnWorldPlaform { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Derived from the id count, not the loaded tracks: 0 ids gives "", 1 gives Single, 2 or 3
        /// give MaxiSingle, 4 to 7 give EP, and 8 or more give Album.
        /// </summary>
        public virtual string GetFormatDuDisque()
        {
            if (PistesId != null && PistesId.Count == 0)
            {
                return "";
            }

            if (PistesId != null && PistesId.Count == 1)
            {
                return Single;
            }

            if (PistesId != null && PistesId.Count > 1 && PistesId.Count <= 3)
            {
                return MaxiSingle;
            }

            if (PistesId != null && PistesId.Count >= 4 && PistesId.Count <= 7)
            {
                return EP;
            }

            return Album;
        }

        public Titre()
        {
            PistesId=new List<string>();
            ArtistesId = new List<string>();
            Contributions = new List<Contribution>();
        }

        /// <summary>
        /// Counts loaded tracks and pluralizes: 1 gives "1 titre", 3 gives "3 titres", 0 gives "0
        /// titre".
        /// </summary>
        public string GetTitresAndDuration()
        {
            String result = "";
            var countTrack = _pistes.Count;
            result = countTrack + " titre";
            if (countTrack > 1)
            {
                result += "s";
            }

            return result;
        }

        /// <summary>
        /// With Owner "A" and MaisonDeDisque "B" the result is "℗© A / B"; with neither set it is a
        /// single space.
        /// </summary>
        public string GetCopyrights()
        {
            String symbols = "";

            String holders = "";

            if(!String.IsNullOrEmpty(Owner))
            {
                symbols = "℗";

                holders = Owner + " / ";
            }            

            if(!String.IsNullOrEmpty(MaisonDeDisque))
            {
                symbols += "©";
                holders += MaisonDeDisque;
            }

            return symbols + " " + holders;
        }

        /// <summary>
        /// Adds the object and its id only when absent, so repeated calls are harmless; the cover
        /// is copied from the first track only while ImageUrl is empty.
        /// </summary>
        public bool Add(Piste piste)
        {
            if (_pistes != null)
            {
                if (!_pistes.Contains(piste))
                {
                    _pistes.Add(piste);
                }

                if (!PistesId.Contains(piste.Id))
                {
                    PistesId.Add(piste.Id);
                }

                if(String.IsNullOrEmpty(ImageUrl))
                {
                    SetImageUrlWithPisteImageUrl();
                }

                return true;
            }

            return false;
        }

        public bool Add(Contribution contrib)
        {
            if (Contributions != null)
            {
                if (!Contributions.Contains(contrib))
                {
                    Contributions.Add(contrib);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the track and its Id from PistesId.
        /// </summary>
        public bool Delete(Piste piste)
        {
            // The id is dropped only when the object itself is found, and true is returned even
            // when nothing was removed.
            if (GetPistes() != null)
            {
                if (GetPistes().Contains(piste))
                {
                    GetPistes().Remove(piste);
                    PistesId.Remove(piste.Id);
                }
                return true;
            }

            return false;
        }

        public bool Delete(Contribution contrib)
        {
            if (Contributions != null)
            {
                if (Contributions.Contains(contrib))
                {
                    Contributions.Remove(contrib);
                }

                return true;
            }

            return false;
        }

        public void SetImageUrlWithPisteImageUrl()
        {
            if (_pistes != null)
            {
                if (_pistes.Count>0)
                {
                    ImageUrl = _pistes[0].ImageUrl;
                }
            }
        }

        public List<string> GetSongsUrl()
		{
            bool isOldPhone = false;

			// Only Android with major version 6 or lower counts as old; on such devices every
			// "https" in the URL becomes "http".
			if (Device.RuntimePlatform == "Android")
			{
				if (DeviceInfo.Version.Major <= 6)
				{
					isOldPhone = true;
				}
				else
				{
					isOldPhone = false;
				}
			}

			List<string> songsUrl = new List<string>();
            String url = "";
			foreach (var p in _pistes)
			{
                // Each URL first has one fixed host fragment swapped for a fixed replacement.
                url = p.SongUrl.Replace("exampleï", "xn--example-uza");

                if (isOldPhone)
                {
                    url = url.Replace("https", "http");
                }

                songsUrl.Add(url);
			}

			return songsUrl;
		}

		public Piste GetPisteBySongUrl(string url)
		{
            if (_pistes != null)
            {
                // Only the stored URL is lowercased, so the argument must already be lowercase;
                // matching is by substring and the first hit wins.
                Piste p = _pistes.FirstOrDefault(s => s.SongUrl.ToLower().Contains(url));
                // Sets the back-reference so callers can reach the owning release from the
                // returned track.
                p?.SetCurrentTitre(this);
                return p;
            }

            return null;
		}

		public Piste GetPisteById(string id)
		{
			if (_pistes != null)
			{
				// Matches the id exactly, and the found track is also tied to this release.
				Piste p = _pistes.FirstOrDefault(s => s.Id == id);
				p?.SetCurrentTitre(this);
				return p;
			}

			return null;
		}
	}
}
