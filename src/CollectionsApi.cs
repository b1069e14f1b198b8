/*
 * Wraps the collection endpoints of the REST API as static calls that build an ApiRequest, send
 * it, and hand the parsed result to a callback. Group lookups go through one ApiRequestQueue.
 * Item, user-collection, create and search reads go through a second. Smart items, update, delete
 * and item add/remove call Execute on the request itself. Each response handler logs a failure and
 * reports null or false to its callback. The nested classes are the JSON shapes Newtonsoft
 * deserializes the responses into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using Newtonsoft.Json;

public static class CollectionsApi {
    
    /// <summary>
    /// Public names matching the level query parameters; GetCollectionItems writes the same
    /// literals itself rather than reading these fields.
    /// </summary>
    public static string KeyMaxLevel = "max_level";
    public static string KeyMinLevel = "min_level";

    /// <summary>
    /// Group lookups have their own queue, apart from requester, which serves item,
    /// user-collection, create and search reads.
    /// </summary>
    private static ApiRequestQueue groupsRequester = new ApiRequestQueue();
    private static ApiRequestQueue requester = new ApiRequestQueue();

    public static void GetCollectionGroups(SongPageType page, System.Action<List<CollectionGroup>> onCompleted) {
        ApiRequest request = new ApiRequest("/content/{instrument}/collection/groups", HTTPMethods.Get, null, false);

        // The instrument segment is taken from the current profile when the call is made, so the
        // groups returned depend on the instrument selected at that moment.
        request.AddUrlSegment("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        request.AddParameter("no_items", true);
        // Sends the enum member name in lower case, e.g. SongPageType.MySongs becomes "mysongs", so
        // renaming a member changes what the server receives.
        request.AddParameter("page_ids", page.ToString().ToLower());

        // The callback runs once the queue delivers the response; onCompleted then receives the
        // group list, or null on failure.
        groupsRequester.Execute<CollectionGroupsResult>(request, delegate(ApiResponse<CollectionGroupsResult> response) {
            OnCollectionGroupsReceived(response, onCompleted);
        });
    }

    private static void OnCollectionGroupsReceived(ApiResponse<CollectionGroupsResult> response, System.Action<List<CollectionGroup>> onCompleted) {

        // onCompleted is invoked here without a null check, so callers of GetCollectionGroups must
        // pass one.
        if (!response.IsSuccess) {
            Debug.LogError("Could not get song collection groups: " + response);
            onCompleted(null);
            return;
        }

        onCompleted(response.Data.Groups);
    }


    /// <summary>
    /// Pages through one stored collection's items with skip and count; the level bounds are
    /// optional filters.
    /// </summary>
    public static void GetCollectionItems(CollectionDetails collection, int skip, int count, int minLevel, int maxLevel, System.Action<List<CollectionSongWithDetailsOrTaskWithDetailsDTO>> onCompleted) {
        ApiRequest request = new ApiRequest("/content/collections/{collection_id}/items", HTTPMethods.Get, null, false);

        request.AddUrlSegment("collection_id", collection.Id);
        request.AddParameter("skip", skip);
        request.AddParameter("count", count);

        // Level bounds are only sent when they narrow the range. For example, minLevel 0 and
        // maxLevel 15 send neither, while minLevel 3 and maxLevel 10 send both.
        if (minLevel > 0) {
            request.AddParameter("min_level", minLevel);
        }

        if (maxLevel < 15) {
            request.AddParameter("max_level", maxLevel);
        }

        requester.Execute<CollectionItemsResult>(request, delegate(ApiResponse<CollectionItemsResult> response) {
            OnCollectionItemsReceived(response, collection, onCompleted);
        });
    }

    /// <summary>
    /// Items come from a named server-side algorithm rather than a collection id; collection is
    /// only used afterwards to stamp the returned songs.
    /// </summary>
    public static void GetSmartCollectionItems(CollectionAlgorithm algorithm, CollectionDetails collection, int skip, int count, Dictionary<string, object> extraParameters, System.Action<List<CollectionSongWithDetailsOrTaskWithDetailsDTO>> onCompleted) {
        ApiRequest request = new ApiRequest("/content/collections/smart/items", HTTPMethods.Post, null, false);

        // An unmapped algorithm makes ToApiString throw here, before the request is sent.
        request.AddParameter("algorithm_id", ToApiString(algorithm));
        request.AddParameter("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        request.AddParameter("skip", skip);
        request.AddParameter("count", count);

        // Each extra key/value pair is added unchanged after the fixed parameters; null means
        // there are none.
        if (extraParameters != null) {
            foreach (var parameter in extraParameters) {
                request.AddParameter(parameter.Key, parameter.Value);
            }
        }

        // Executed on the request itself, not routed through requester.
        request.Execute<CollectionItemsResult>(delegate(ApiResponse<CollectionItemsResult> response) {
            OnCollectionItemsReceived(response, collection, onCompleted);
        });
    }

    /// <summary>
    /// Shared by the plain and smart item calls.
    /// </summary>
    private static void OnCollectionItemsReceived(ApiResponse<CollectionItemsResult> response, CollectionDetails collection, System.Action<List<CollectionSongWithDetailsOrTaskWithDetailsDTO>> onCompleted) {

        if (!response.IsSuccess) {
            Debug.LogError("Could not get collection items: " + response);
            onCompleted(null);
        } else {

            // Song items get collection.Id written onto their SongDetails before the list is
            // handed on; other item types are left untouched. A null Items list skips this and
            // reaches onCompleted as null even on success.
            if (response.Data.Items != null) {
                foreach(var item in response.Data.Items) {
                    if (item.Type == CollectionSongWithDetailsOrTaskWithDetailsDTO.ItemType.Song) {
						
						item.SongDetails.CollectionId = collection.Id;
                    }
                }
            }

            onCompleted(response.Data.Items);

        }
    }

    /// <summary>
    /// Lists collections from the collections/my endpoint for the current instrument, without their
    /// items.
    /// </summary>
    public static void GetUserCollections(System.Action<List<CollectionEntry>> onCompleted) {
        ApiRequest request = new ApiRequest("/content/{instrument}/collections/my", HTTPMethods.Get, null, false);

        request.AddUrlSegment("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        request.AddParameter("no_items", true);

        requester.Execute<UserCollectionsResult>(request, delegate(ApiResponse<UserCollectionsResult> response) {
            OnUserCollectionsReceived(response, onCompleted);
        });
    }

    private static void OnUserCollectionsReceived(ApiResponse<UserCollectionsResult> response, System.Action<List<CollectionEntry>> onCompleted) {

        if (!response.IsSuccess) {
            Debug.LogError("Could not get user collections: " + response);
            onCompleted(null);
            return;
        }

        onCompleted(response.Data.Collections);
    }

    /// <summary>
    /// The callback receives the new collection's id from the response, or null on failure;
    /// collection.Id is neither read nor updated here.
    /// </summary>
    public static void CreateCollection(CollectionDetails collection, System.Action<string> onCompleted) {
        ApiRequest request = new ApiRequest("/content/{instrument}/collections", HTTPMethods.Post, null, false);

        request.AddUrlSegment("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        request.AddParameter("title", collection.Title);
        request.AddParameter("description", collection.Description);
        request.AddParameter("public", collection.Public);

        requester.Execute<CreateCollectionResult>(request, delegate(ApiResponse<CreateCollectionResult> response) {
            OnCollectionCreated(response, onCompleted);
        });
    }

    /// <summary>
    /// Sends the same title, description and public fields as CreateCollection, addressed by
    /// collection.Id; the callback gets true only on success.
    /// </summary>
    public static void UpdateCollection(CollectionDetails collection, System.Action<bool> onCompleted) {
        ApiRequest request = new ApiRequest("/content/collections/{collection_id}", HTTPMethods.Put, null, false);

        request.AddUrlSegment("collection_id", collection.Id);
        request.AddParameter("title", collection.Title);
        request.AddParameter("description", collection.Description);
        request.AddParameter("public", collection.Public);

        request.Execute(delegate(ApiResponse response) {
            OnRequestCompleted(response, onCompleted);
        });
    }

    public static void DeleteCollection(CollectionDetails collection, System.Action<bool> onCompleted) {
        ApiRequest request = new ApiRequest("/content/collections/{collection_id}", HTTPMethods.Delete, null, false);

        request.AddUrlSegment("collection_id", collection.Id);

        request.Execute(delegate(ApiResponse response) {
            OnRequestCompleted(response, onCompleted);
        });
    }

    /// <summary>
    /// Adds a single song by wrapping it in a one-element item array; onCompleted may be null.
    /// </summary>
    public static void AddSongToCollection(CollectionDetails collection, Song song, System.Action<bool> onCompleted = null) {
        ApiRequest request = new ApiRequest("/content/collections/{collection_id}/items", HTTPMethods.Put, null, false);

        request.AddUrlSegment("collection_id", collection.Id);
        request.AddParameter("items", CreateItemDtos(song));

        request.Execute(delegate(ApiResponse response) {
            OnRequestCompleted(response, onCompleted);
        });
    }

    /// <summary>
    /// itemIds are sent as plain strings, unlike AddSongToCollection, which sends typed item
    /// objects.
    /// </summary>
    public static void RemoveItemsFromCollection(CollectionDetails collection, string[] itemIds, System.Action<bool> onCompleted = null) {
        ApiRequest request = new ApiRequest("/content/collections/{collection_id}/items", HTTPMethods.Delete, null, false);

        request.AddUrlSegment("collection_id", collection.Id);
        request.AddParameter("items", itemIds);

        request.Execute(delegate(ApiResponse response) {
            OnRequestCompleted(response, onCompleted);
        });
    }

    /// <summary>
    /// A null onCompleted is tolerated on both branches; on success the id comes from the
    /// response's id field.
    /// </summary>
    private static void OnCollectionCreated(ApiResponse<CreateCollectionResult> response, System.Action<string> onCompleted = null) {

        if (!response.IsSuccess) {
            Debug.LogError("Could not make request: " + response);
            if (onCompleted != null) {
                onCompleted(null);
            }
        } else {
            if (onCompleted != null) {
                onCompleted(response.Data.CollectionId);
            }
        }
    }

    /// <summary>
    /// Shared completion for requests with no body to parse. It logs on failure and passes
    /// IsSuccess on, and it skips the callback when it is null.
    /// </summary>
    private static void OnRequestCompleted(ApiResponse response, System.Action<bool> onCompleted) {

        if (!response.IsSuccess) {
            Debug.LogError("Could not make request: " + response);
        }

        if (onCompleted != null) {
            onCompleted(response.IsSuccess);
        }
    }

    /// <summary>
    /// The single DTO serializes with the keys type and id through its JsonProperty names.
    /// </summary>
    private static CollectionItemDto[] CreateItemDtos(Song song) {
        var dto = new CollectionItemDto();
        dto.ItemType = "song";
        dto.ItemId = song.SongId;
        var arr = new[] { dto };
        return arr;
    }

    /// <summary>
    /// phrase is trimmed before sending, so it must not be null. skip and count page through the
    /// results, and NextSkip in the result carries the server's next offset.
    /// </summary>
    public static void SearchCollections(string phrase, int skip, int count, System.Action<CollectionSearchResults> onCompleted) {
        ApiRequest request = new ApiRequest("/content/{instrument}/collections/search", HTTPMethods.Get, null, false);

        request.AddUrlSegment("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        request.AddParameter("phrase", phrase.Trim());
        request.AddParameter("skip", skip);
        request.AddParameter("count", count);

        requester.Execute<CollectionSearchResults>(request, delegate(ApiResponse<CollectionSearchResults> response) {
            OnSearchResultsReceived(response, onCompleted);
        });
    }

    /// <summary>
    /// On success the whole result object is passed on, keeping TotalCount and NextSkip alongside
    /// Items.
    /// </summary>
    private static void OnSearchResultsReceived(ApiResponse<CollectionSearchResults> response, System.Action<CollectionSearchResults> onCompleted) {

        if (!response.IsSuccess) {
            Debug.LogError("Could not get collections: " + response);
            onCompleted(null);
        } else {
            onCompleted(response.Data);
        }
    }

    /// <summary>
    /// Each CollectionAlgorithm value needs a case here, or smart-item requests for it throw
    /// NotImplementedException.
    /// </summary>
    private static string ToApiString(this CollectionAlgorithm algorithm) {

        switch (algorithm) {
            case CollectionAlgorithm.HotSongs:
                return "hot_songs";
            case CollectionAlgorithm.MySongs:
                return "my_songs";
            case CollectionAlgorithm.SongsHistory:
                return "songs_history";
            case CollectionAlgorithm.TopSongs:
                return "top_songs";
            case CollectionAlgorithm.TrendingSongs:
                return "trending_songs";
            case CollectionAlgorithm.SongsCompleted:
                return "songs_completed";
            case CollectionAlgorithm.SongsUncompleted:
                return "songs_uncompleted";
            case CollectionAlgorithm.SongsFavorites:
                return "songs_favorites";
            default:
                throw new NotImplementedException("No API string defined for " + algorithm);
        }
    }

    /// <summary>
    /// Properties without JsonProperty rely on Newtonsoft's default name matching, which ignores
    /// case, so Groups binds to a groups field.
    /// </summary>
    public class CollectionGroupsResult {
        public List<CollectionGroup> Groups { get; set; }

    }

    public class CollectionItemsResult {
        public List<CollectionSongWithDetailsOrTaskWithDetailsDTO> Items { get; set; }
    }

    /// <summary>
    /// Only the two snake_case fields need explicit names; Items binds by default matching.
    /// </summary>
    public class CollectionSearchResults {

        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        [JsonProperty("next_skip")]
        public int NextSkip { get; set; }

        public List<CollectionEntry> Items { get; set; }

    }

    public class UserCollectionsResult {
        public List<CollectionEntry> Collections { get; set; }
    }

    public class CreateCollectionResult {
        [JsonProperty("id")]
        public string CollectionId { get; set; }
    }

    /// <summary>
    /// Serialized into the items parameter of AddSongToCollection.
    /// </summary>
    public class CollectionItemDto {
        
        public CollectionItemDto() {
            
        }

        [JsonProperty("type")]
        public string ItemType { get; set; }
        [JsonProperty("id")]
        public string ItemId { get; set; }
    }
}
