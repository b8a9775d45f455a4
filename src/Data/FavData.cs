using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorreTor.Api;

namespace DorreTor.Data
{
    /// <summary>
    /// The signed-in user's favourites for FavPage. Each request appends one page of items.
    /// </summary>
    public class FavData : NotifyBaseClass
    {
        public FavData()
        {
            Data = new ObservableCollection<ApiItem>();
        }

        public void Destroy()
        {
            Data.Clear();
        }

        /// <summary>
        /// Ignored while a request is running, so a refresh cannot add the same page twice.
        /// </summary>
        public void Request(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            Busy = true;
            Module.Http.Get(url, json =>
            {
                var api = Module.JsonParser.Parse<ApiList>(json);
                if (api != null)
                {
                    foreach (var item in api.data) Data.Add(item);
                }
                Busy = false;
            });
        }

        public IList<ApiItem> Data { get; set; }
    }
}
