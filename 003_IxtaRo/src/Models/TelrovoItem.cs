/*
 * Base class for every stored model, giving each one a string Id, a name, a description and an
 * image URL. It also has overridable Add and Update hooks that take the data store.
 */
using System;
using System.Threading.Tasks;
using IxtaRo.Services;

namespace IxtaRo.Models
{
    public class TelrovoItem
    {

        /// <summary>
        /// Backing field for ImageUrl; the getter rewrites it in place, so the stored value changes
        /// on the first read.
        /// </summary>
        protected string _imageUrl;

        [SQLite.PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ImageUrl
        {
            get => GetFaultImageUrl();
            set => _imageUrl = value;
        }

        /// <summary>
        /// Replaces each occurrence of the non-ASCII label with the ASCII spelling given, writes
        /// the result back to _imageUrl and returns it. A null or empty value is returned
        /// unchanged.
        /// </summary>
        public virtual  string GetFaultImageUrl()
        {
            if (!string.IsNullOrEmpty(_imageUrl))
            {
                _imageUrl = _imageUrl.Replace("bücher", "xn--bcher-kva");
            }
            return _imageUrl;
        }

        /// <summary>
        /// Default hook reports false without touching the store; subclasses override it to persist
        /// themselves.
        /// </summary>
        public virtual async Task <bool> Add(TelrovoDataStore ds)
        {
            return await Task.FromResult(false);
        }

        public virtual async Task<bool> Update(TelrovoDataStore ds)
        {
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Every new item gets a fresh Guid string as Id, so the SQLite primary key is never empty
        /// unless a caller overwrites it.
        /// </summary>
        public TelrovoItem()
        {
            Id = Guid.NewGuid().ToString();
        }

    }
}
