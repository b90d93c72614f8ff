/*
 * Generic async contract for adding, updating, deleting, fetching and searching items. Each lookup
 * takes an optional Type argument to narrow the kind of item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxtaRo.Services
{
    public interface ITelrovoDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id, Type type = null);
        /// <summary>
        /// forceRefresh defaults to false, so callers must ask explicitly for fresh data.
        /// </summary>
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false, Type type = null);
        Task<IEnumerable<T>> SearchAsync(string searchText, Type type = null);
    }
}
