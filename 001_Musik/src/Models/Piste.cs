/*
 * Models one track with its song URL, genre ids, contributions and shares, and writes itself to
 * the Firebase database under ApplicationName/Piste. Add creates the node and learns its generated
 * key, while Update overwrites an existing node by Id, so Update needs a prior Add or a known Id.
 * Properties marked JsonIgnore and the private fields, such as the owning Titre set by
 * SetCurrentTitre, stay in memory and are not sent.
 */
using System;
using System.Collections.Generic;
using Firebase.Database.Query;
using Newtonsoft.Json;
using IxtaRo.Models;
using IxtaRo.Services;

namespace Musik.Models
{
    public class Piste : TelrovoItem
    {
        private Titre _currentTitre;
        private bool bCoeur;


        [JsonIgnore]
        public String Coeur { get; set; }

        [JsonIgnore]
        public bool IsCoeur { get; set; }

        [JsonIgnore]
        public int Streams { get; set; }
        [JsonIgnore]
        public int Royalties { get; set; }

        public Titre GetCurrentTitre()
        {
            return _currentTitre;
        }

        public void SetCurrentTitre(Titre titre)
        {
            _currentTitre = titre;
        }

        public void SetCoeur(bool ok)
        {
            bCoeur = ok;
        }

        public bool GetCoeur()
        {
            return bCoeur;
        }

        public string SongUrl { get; set; }
        public string GenreId { get; set; }
        public string SousGenreId { get; set; }
        public string RemixName { get; set; }
        public DateTime DateOfRecord { get; set; }
        public string Owner { get; set; }
        public List<Contribution> Contributions { get; set; }
        public List<Partage> Partages { get; set; }
        public bool IsInstrumental { get; set; }
        public string ISRC { get; set; }

        public void Add(Partage partage)
        {
            if (Partages == null)
            {
                Partages = new List<Partage>();
            }

            Partages.Add(partage);
        }

        /// <summary>
        /// The cast happens before the try, so a store that is not a MockDataStore throws instead
        /// of returning false.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> Add(TelrovoDataStore ds)
        {
            var datastore = (Musik.Services.MockDataStore)ds;

            try
            {
                // Posting creates a child with a generated key; that key is copied into Id and the
                // object is put again so the stored node carries its own Id, then it is cached in
                // Pistes, replacing any earlier entry.
                var item = await TelrovoDataStore._client
                    .Child(TelrovoDataStore.ApplicationName).Child("Piste")
                    .PostAsync(this, true);
                if (item != null)
                {
                    Id = item.Key;

                    await TelrovoDataStore._client
                        .Child(TelrovoDataStore.ApplicationName).Child("Piste").Child(Id).PutAsync(this);
                    datastore.Pistes[Id] = this;

                    return true;
                }
            }
            catch (Exception exp)
            {

            }

            return false;

        }

        /// <summary>
        /// Replaces the whole node at Piste/Id; any exception yields false, and the Pistes cache is
        /// left as it was.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> Update(TelrovoDataStore ds)
        {
            var datastore = (Musik.Services.MockDataStore)ds;

            try
            {
                await TelrovoDataStore._client
                    .Child(TelrovoDataStore.ApplicationName).Child("Piste").Child(Id).PutAsync(this);

                return true;
            }
            catch (Exception exp)
            {

            }

            return false;

        }
    }
}
