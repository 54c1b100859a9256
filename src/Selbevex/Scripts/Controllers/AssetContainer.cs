/*
 * Holds the built-in ship, trail, background, fury and explosion assets, creates instances from
 * them, and on start fetches extra ships from a remote JSON index. Start runs DownloadOnlineShips,
 * which downloads the index text, then one thumbnail texture per ship entry, and adds a copy of
 * the online ship template for each thumbnail that arrives. OnlineAssetsReady turns true when that
 * coroutine ends, whether or not anything was downloaded. The lookup dictionaries are built lazily
 * on first read from the serialized lists, keyed by each item's Id cast to its enum.
 * AllShipPrefabs joins built-in and downloaded ships, so CreateShipAvatar can find either kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Dranolio.PanDownloadManager;
using Dranolio.PanDownloadManager;
using Newtonsoft.Json;
using Selbevex.Scripts.DataContainers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Entities.Avatars.Components;
using Selbevex.Scripts.Enums;
using UnityEngine;

namespace Selbevex.Scripts.Controllers
{
    public class AssetContainer : Singleton<AssetContainer>
    {
        [SerializeField] private List<ShipData> _ships;
        [SerializeField] private List<TrailData> _trails;
        [SerializeField] private List<BackgroundData> _backgrounds;
        [SerializeField] private List<FuryData> _furyDatas;
        [SerializeField] private List<GameObject> _explosionPrefabs;

        // Online ships are copies of this Custom ship (its prefab is their plain avatar).
        [SerializeField] private ShipData _onlineShipTemplate;
        [SerializeField] private PanDownloadManager _downloadManager;
        [SerializeField] private string _contentUrl = "http://127.0.0.1:8765/assetinfo.json";

        private readonly List<ShipData> _onlineShips = new List<ShipData>();
        private Dictionary<FuryType, FuryData> _furyDataMap;
        private Dictionary<TrailType, TrailData> _trailMap;
        private Dictionary<BackgroundType, BackgroundData> _backgroundMap;

        public bool OnlineAssetsReady { get; private set; }

        /// <summary>
        /// Built once on first read, so later changes to the serialized list are not picked up;
        /// ToDictionary throws if two items share an Id.
        /// </summary>
        public Dictionary<FuryType, FuryData> FuryDatas =>
            _furyDataMap ??= _furyDatas.ToDictionary(data => (FuryType) data.Id);

        public Dictionary<TrailType, TrailData> TrailPrefabs =>
            _trailMap ??= _trails.ToDictionary(data => (TrailType) data.Id);

        public Dictionary<BackgroundType, BackgroundData> BackgroundPrefabs =>
            _backgroundMap ??= _backgrounds.ToDictionary(data => (BackgroundType) data.Id);

        /// <summary>
        /// Concat is lazy, so each enumeration sees the online ships added so far, and built-in
        /// ships always come first in a search.
        /// </summary>
        public IEnumerable<ShipData> AllShipPrefabs => _ships.Concat(_onlineShips);

        private void Start()
        {
            // Runs across frames; until it finishes, AllShipPrefabs yields only the built-in
            // ships.
            StartCoroutine(DownloadOnlineShips());
        }

        public Explosion CreateExplosion(int type)
        {
            // The type is a raw index into _explosionPrefabs, so a value outside the list throws.
            return Instantiate(_explosionPrefabs[type]).GetComponent<Explosion>();
        }

        public Trail CreateTrail(TrailType type)
        {
            // Throws KeyNotFoundException when no TrailData has this type as its Id.
            return Instantiate(TrailPrefabs[type].Prefab).GetComponent<Trail>();
        }

        public Entities.Avatars.Avatar CreateShipAvatar(ShipType type, int subId)
        {
            // Non-Custom types match on type alone and ignore subId, while Custom ships must also
            // match SubId. If nothing matches, the first built-in ship is used: type Custom with
            // subId 7 and no downloaded ship of SubId 7 gives _ships[0].
            var ship = AllShipPrefabs.FirstOrDefault(data => (ShipType) data.Id == type && (type != ShipType.Custom || data.SubId == subId))
                       ?? _ships[0];
            return Instantiate(ship.Prefab).GetComponent<Entities.Avatars.Avatar>();
        }

        private IEnumerator DownloadOnlineShips()
        {
            // The same dictionary collects both download rounds and is cleared between them.
            var files = new Dictionary<PanDownloadRequest, PanDownloadedFile>();
            yield return Download(new List<PanDownloadRequest> { new PanDownloadRequest(_contentUrl, FileTypes.Text) }, files);

            // If the index fails or is not text, no ships are added, but OnlineAssetsReady is
            // still set below.
            if (files.Values.FirstOrDefault() is PanDownloadedText assetInfoText)
            {
                var contentUri = new Uri(_contentUrl);
                var entries = JsonConvert.DeserializeObject<AssetInfo>(assetInfoText.Text).GetShipEntries()
                    .ToDictionary(entry => new PanDownloadRequest(new Uri(contentUri, entry.Identifier + ".png").ToString(), FileTypes.Texture2D));

                files.Clear();
                yield return Download(entries.Keys.ToList(), files);

                foreach (var entry in entries)
                {
                    // The lookup by entry.Key finds a result only if the manager keys results by
                    // these request objects or equal ones; a missing or non-texture result
                    // silently drops that ship.
                    if (files.TryGetValue(entry.Key, out var file) && file is PanDownloadedTexture2D thumbnail)
                    {
                        _onlineShips.Add(CreateOnlineShip(entry.Value, thumbnail.Texture2D));
                    }
                }
            }

            OnlineAssetsReady = true;
        }

        /// <summary>
        /// Turns the manager's completion event into a coroutine step: the callback copies each
        /// result into files, overwriting equal keys, and sets completed.
        /// </summary>
        private IEnumerator Download(List<PanDownloadRequest> requests, Dictionary<PanDownloadRequest, PanDownloadedFile> files)
        {
            var completed = false;
            Action<Dictionary<PanDownloadRequest, PanDownloadedFile>> onCompleted = result =>
            {
                foreach (var pair in result)
                {
                    files[pair.Key] = pair.Value;
                }
                completed = true;
            };

            // Subscribing before DownloadFiles ensures a completion raised during that call is not
            // missed.
            _downloadManager.AllDownloadsAreCompleted += onCompleted;
            _downloadManager.DownloadFiles(requests);
            // The wait ends only when the manager raises AllDownloadsAreCompleted.
            yield return new WaitUntil(() => completed);
            // Unsubscribing keeps later batches from writing into this call's dictionary.
            _downloadManager.AllDownloadsAreCompleted -= onCompleted;
        }

        private ShipData CreateOnlineShip(ShipAssetEntry entry, Texture2D thumbnail)
        {
            // Instantiate makes a copy of the template, so the per-ship values set below leave the
            // template itself unchanged.
            var ship = Instantiate(_onlineShipTemplate);
            ship.name = entry.Identifier;
            // SubId is the value CreateShipAvatar and PlayerData use to tell Custom ships apart.
            ship.SubId = entry.Id;
            ship.AvailableTimestamp = entry.AvailableTimestamp;
            ship.Price = entry.Price;
            ship.Description = entry.Description;
            ship.New = entry.New;
            // The sprite spans the whole texture with its pivot at the center.
            ship.Thumbnail = Sprite.Create(thumbnail, new Rect(0, 0, thumbnail.width, thumbnail.height), new Vector2(0.5f, 0.5f));
            return ship;
        }
    }
}
