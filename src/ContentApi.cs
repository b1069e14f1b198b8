/*
 * Wraps the content web API for song collections. Each call builds a request from a path template,
 * filled with the current instrument or a collection id, plus parameters, and passes the response
 * to a private handler. Callback variants report failure with null, or with false for update-style
 * calls, after a message or an error log. The two observable overloads use a fully addressed
 * builder with HTTP.RequestJson and emit only the response data. LoadCollections runs on its own
 * task queue, item, user, create and search requests share a second one, and the rest execute the
 * builder directly.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Privaren.Networking;

public static class ContentApi
{
    /// <summary>
    /// Group loading has its own queue instance, separate from the one shared by the item,
    /// user-collection, create and search requests below.
    /// </summary>
    private static TaskQueue taskLoadCollections = new TaskQueue();
    private static TaskQueue taskLoadCollection = new TaskQueue();

    // Group Collections

    public class LoadCollectionsResult
    {
        public List<CollectionGroup> Groups { get; set; }
    }

    /// <summary>
    /// The pages value is sent as its ToString text in lower case. successCallback must not be
    /// null, since the handler invokes it on both success and failure.
    /// </summary>
    public static void LoadCollections(PageIds pages, Action<List<CollectionGroup>> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/{instrument}/collection/groups");
        urlBuilder.AddPath("instrument", ProfileManager.CurrentInstrument.ApiString());
        urlBuilder.AddParameter("no_items", true);
        urlBuilder.AddParameter("page_ids", pages.ToString().ToLower());

        taskLoadCollections.Execute<LoadCollectionsResult>(urlBuilder, response => HandleLoadCollectionsResult(response, successCallback));
    }

    private static void HandleLoadCollectionsResult(Response<LoadCollectionsResult> response, Action<List<CollectionGroup>> successCallback)
    {
        if (!response.IsSuccess)
        {
            response.ProvideMessage("Could not get song collection groups");
            successCallback(null);
            return;
        }
        successCallback(response.Data.Groups);
    }

    /// <summary>
    /// Observable counterpart: the path is formatted directly and the builder gets
    /// Configuration.ApiAddress. Each response is mapped straight to its Data, with no IsSuccess
    /// check or message applied here, unlike the callback overload.
    /// </summary>
    public static UniRx.IObservable<LoadCollectionsResult> LoadCollections(PageIds pages)
    {
        string path = string.Format("/content/{0}/collection/groups", ProfileManager.CurrentInstrument.ApiString());

        var urlBuilder = new Privaren.Networking.UrlBuilder(Configuration.ApiAddress, path)
            .AddParameter("no_items", true)
            .AddParameter("page_ids", pages.ToString().ToLower());
            
        return HTTP.RequestJson<LoadCollectionsResult>(urlBuilder)
            .Select(response => response.Data);
    }

    // Collection

    public class LoadCollectionResult
    {
        public List<CollectionItem> Items { get; set; }
    }

    /// <summary>
    /// Paging is by skip and count. Level filters are sent only when they narrow the range: with
    /// minimumLevel 0 and maximumLevel 15 neither is added, while 3 and 10 add both, so 0 and 15
    /// act as open ends. is_licensed is sent only when the nullable has a value.
    /// </summary>
    public static void LoadCollection(Collection collection, int offset, int count, int minimumLevel, int maximumLevel, bool? isLicensed, Action<List<CollectionItem>> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/collections/{collection_id}/items");
        urlBuilder.AddPath("collection_id", collection.Id);
        urlBuilder.AddParameter("skip", offset);
        urlBuilder.AddParameter("count", count);

        if (minimumLevel > 0)
            urlBuilder.AddParameter("min_level", minimumLevel);

        if (maximumLevel < 15)
            urlBuilder.AddParameter("max_level", maximumLevel);

        if (isLicensed.HasValue)
            urlBuilder.AddParameter("is_licensed", isLicensed.Value);

        taskLoadCollection.Execute<LoadCollectionResult>(urlBuilder, response => HandleLoadCollectionResult(response, collection, successCallback));
    }

    /// <summary>
    /// POSTs algorithm, instrument and paging, then adds every filters entry as a parameter under
    /// its own key, and null filters add nothing. The collection argument is not sent; it is only
    /// used to stamp its id on the returned songs.
    /// </summary>
    public static void LoadSmartCollection(SmartAlgorithm algorithm, Collection collection, int offset, int count, Dictionary<String, object> filters, Action<List<CollectionItem>> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/collections/smart/items", HTTPMethods.Post);
        urlBuilder.AddParameter("algorithm_id", algorithm.ApiString());
        urlBuilder.AddParameter("instrument", ProfileManager.CurrentInstrument.ApiString());
        urlBuilder.AddParameter("skip", offset);
        urlBuilder.AddParameter("count", count);

        if (filters != null)
        {
            foreach (var kv in filters)
            {
                urlBuilder.AddParameter(kv.Key, kv.Value);
            }
        }

        urlBuilder.Execute<LoadCollectionResult>(response => HandleLoadCollectionResult(response, collection, successCallback));
    }

    /// <summary>
    /// Shared by LoadCollection and LoadSmartCollection. On failure a message is provided and the
    /// callback gets null. On success, song items are linked before the callback runs, and a null
    /// Items list is passed on as null.
    /// </summary>
    private static void HandleLoadCollectionResult(Response<LoadCollectionResult> response, Collection collection, Action<List<CollectionItem>> successCallback)
    {
        if (!response.IsSuccess)
        {
            response.ProvideMessage("Could not get collection items");
            successCallback(null);
            return;
        }

        // link each song to its collection
        if (response.Data.Items != null)
        {
            foreach (CollectionItem item in response.Data.Items)
            {
                // Items of other types are passed on unchanged.
                if(item.Type == CollectionItemType.Song)
                {
                    item.SongDetails.CollectionId = collection.Id;
                }
            }
        }
        successCallback(response.Data.Items);
    }

    // User Collections

    public class LoadUserCollectionsResult
    {
        public List<CollectionInfo> Collections { get; set; }
    }

    /// <summary>
    /// Uses the same queue as the item, create and search requests, not the group queue.
    /// </summary>
    public static void LoadUserCollections(Action<List<CollectionInfo>> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/{instrument}/collections/my");
        urlBuilder.AddPath("instrument", ProfileManager.CurrentInstrument.ApiString());
        urlBuilder.AddParameter("no_items", true);

        taskLoadCollection.Execute<LoadUserCollectionsResult>(urlBuilder, response => HandleLoadUserCollectionsResult(response, successCallback));
    }

    /// <summary>
    /// Observable counterpart of the callback overload above, emitting the response Data.
    /// </summary>
    public static UniRx.IObservable<LoadUserCollectionsResult> LoadUserCollections(PageIds pages)
    {
        string path = string.Format("/content/{0}/collections/my", ProfileManager.CurrentInstrument.ApiString());

        var urlBuilder = new Privaren.Networking.UrlBuilder(Configuration.ApiAddress, path)
            .AddParameter("no_items", true);

        return HTTP.RequestJson<LoadUserCollectionsResult>(urlBuilder)
            .Select(response => response.Data);
    }

    private static void HandleLoadUserCollectionsResult(Response<LoadUserCollectionsResult> response, Action<List<CollectionInfo>> successCallback)
    {
        if (!response.IsSuccess)
        {
            response.ProvideMessage("Could not get user collections");
            successCallback(null);
            return;
        }
        successCallback(response.Data.Collections);
    }

    /// <summary>
    /// Maps the JSON id field of a create response to CollectionId.
    /// </summary>
    public class CreateCollectionResult
    {
        [JsonProperty("id")]
        public String CollectionId { get; set; }
    }

    /// <summary>
    /// Title, description and public flag are posted for the current instrument. The callback
    /// receives the new id, or null on failure.
    /// </summary>
    public static void CreateCollection(Collection collection, Action<string> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/{instrument}/collections", HTTPMethods.Post);
        urlBuilder.AddPath("instrument", ProfileManager.CurrentInstrument.ApiString());
        urlBuilder.AddParameter("title", collection.Title);
        urlBuilder.AddParameter("description", collection.Description);
        urlBuilder.AddParameter("public", collection.Public);

        taskLoadCollection.Execute<CreateCollectionResult>(urlBuilder, response => HandleCreateCollectionResult(response, successCallback));
    }

    /// <summary>
    /// Sends the same three fields as CreateCollection to the collection's id with PUT. The
    /// callback receives true or false.
    /// </summary>
    public static void UpdateCollection(Collection collection, Action<bool> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/collections/{collection_id}", HTTPMethods.Put);
        urlBuilder.AddPath("collection_id", collection.Id);
        urlBuilder.AddParameter("title", collection.Title);
        urlBuilder.AddParameter("description", collection.Description);
        urlBuilder.AddParameter("public", collection.Public);

        urlBuilder.Execute(response => HandleUpdateCollectionResult(response, successCallback));
    }

    /// <summary>
    /// Reuses the update handler, so a delete reports the same true/false result.
    /// </summary>
    public static void DeleteCollection(Collection collection, Action<bool> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/collections/{collection_id}", HTTPMethods.Delete);
        urlBuilder.AddPath("collection_id", collection.Id);

        urlBuilder.Execute(response => HandleUpdateCollectionResult(response, successCallback));
    }

    /// <summary>
    /// Wraps the single song in a one-entry ItemArray for the items parameter. The callback may be
    /// omitted because the handler checks for null.
    /// </summary>
    public static void AddCollectionItem(Collection collection, Song item, Action<bool> successCallback = null)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/collections/{collection_id}/items", HTTPMethods.Put);
        urlBuilder.AddPath("collection_id", collection.Id);
        urlBuilder.AddParameter("items", CreateCollectionItemArray(item));

        urlBuilder.Execute(response => HandleUpdateCollectionResult(response, successCallback));
    }

    /// <summary>
    /// Sends the raw item id array with DELETE on the same items path that AddCollectionItem uses
    /// with PUT.
    /// </summary>
    public static void RemoveCollectionItem(Collection collection, String[] itemIds, Action<bool> successCallback = null)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/collections/{collection_id}/items", HTTPMethods.Delete);
        urlBuilder.AddPath("collection_id", collection.Id);
        urlBuilder.AddParameter("items", itemIds);

        urlBuilder.Execute(response => HandleUpdateCollectionResult(response, successCallback));
    }

    /// <summary>
    /// Unlike the load handlers, failures here go to Debug.LogError instead of ProvideMessage, and
    /// a null callback is tolerated.
    /// </summary>
    private static void HandleCreateCollectionResult(Response<CreateCollectionResult> response, Action<string> successCallback = null)
    {
        if (!response.IsSuccess)
        {
            Debug.LogError("Could not make request: " + response);
            if (successCallback != null)
                successCallback(null);
            return;
        }

        if (successCallback != null)
            successCallback(response.Data.CollectionId);
    }

    /// <summary>
    /// Takes the untyped Response because no body is read. It logs on failure and passes IsSuccess
    /// to the callback whenever one is given.
    /// </summary>
    private static void HandleUpdateCollectionResult(Response response, Action<bool> successCallback)
    {
        if (!response.IsSuccess)
            Debug.LogError("Could not make request: " + response);

        if (successCallback != null)
            successCallback(response.IsSuccess);
    }

    /// <summary>
    /// Builds the items payload: type is fixed to song and the id comes from SongId.
    /// </summary>
    private static ItemArray[] CreateCollectionItemArray(Song item)
    {
        var entry = new ItemArray();
        entry.ItemType = "song";
        entry.ItemId = item.SongId;

        ItemArray[] itemArray = new ItemArray[] { entry };
        return itemArray;
    }

    /// <summary>
    /// These strings match the level and licence parameter names LoadCollection sends, so they can
    /// serve as filter keys for LoadSmartCollection.
    /// </summary>
    public static String KeyMaxLevel = "max_level";
    public static String KeyMinLevel = "min_level";
    public static String KeyIsLicensed = "is_licensed";

    /// <summary>
    /// Each entry serializes to a JSON object with type and id keys.
    /// </summary>
    public class ItemArray
    {
        [JsonProperty("type")]
        public string ItemType { get; set; }
        [JsonProperty("id")]
        public string ItemId { get; set; }
    }

    // Search

    public class SearchResult
    {
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }
        [JsonProperty("next_skip")]
        public int NextSkip { get; set; }
        public List<CollectionInfo> Items { get; set; }
    }

    /// <summary>
    /// The phrase is trimmed before sending, so it must not be null. The whole SearchResult, counts
    /// included, reaches the callback, or null on failure.
    /// </summary>
    public static void SearchCollections(string phrase, int offset, int count, Action<SearchResult> successCallback)
    {
        UrlBuilder urlBuilder = new UrlBuilder("/content/{instrument}/collections/search");
        urlBuilder.AddPath("instrument", ProfileManager.CurrentInstrument.ApiString());
        urlBuilder.AddParameter("phrase", phrase.Trim());
        urlBuilder.AddParameter("skip", offset);
        urlBuilder.AddParameter("count", count);

        taskLoadCollection.Execute<SearchResult>(urlBuilder, response => HandleSearchCollectionsResult(response, successCallback));
    }

    private static void HandleSearchCollectionsResult(Response<SearchResult> response, Action<SearchResult> successCallback)
    {
        if (!response.IsSuccess)
        {
            response.ProvideMessage("Could not get collections");
            successCallback(null);
            return;
        }
        successCallback(response.Data);
    }

    /// <summary>
    /// Maps each SmartAlgorithm to the algorithm_id value that LoadSmartCollection sends. A value
    /// with no case throws NotImplementedException, so a new enum member needs a case here before
    /// it can be requested.
    /// </summary>
    private static String ApiString(this SmartAlgorithm algorithm)
    {
        switch (algorithm)
        {
            case SmartAlgorithm.HotSongs: return "hot_songs";
            case SmartAlgorithm.MySongs: return "my_songs";
            case SmartAlgorithm.SongsHistory: return "songs_history";
            case SmartAlgorithm.TopSongs: return "top_songs";
            case SmartAlgorithm.TrendingSongs: return "trending_songs";
            case SmartAlgorithm.SongsCompleted: return "songs_completed";
            case SmartAlgorithm.SongsUncompleted: return "songs_uncompleted";
            case SmartAlgorithm.SongsFavorites: return "songs_favorites";
            default:
                throw new NotImplementedException("No API string defined for " + algorithm);
        }
    }
}
