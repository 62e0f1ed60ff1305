/*
 * Keeps a set of config items on disk in three folders (preparing, current and old), loads and
 * checks them, and refreshes them from a remote index. The constructor first moves any item IDs
 * recorded in configInfo from preparing into current, keeping the previous copy in old. It then
 * reads every item folder under current and finally downloads the remote index, which starts
 * bundle downloads for items that are missing or stale. Each download that reports an update adds
 * its ID to configInfo, and with auto-enrolling on, CheckUpdates promotes and reloads it at once.
 * Participation state per item ID is shared by every path and saved through
 * participationPersistence after each load pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Core;
using SyleRex.TG.Core.Persistence;
using SyleRex.TG.Mediator.Utils;
using SyleRex.TG.Tools;
using UnityEngine;

namespace SyleRex.TG.Mediator.Config
{
    /// <summary>
    /// Subclasses supply the folder paths, the pending ID list and the AddItem/ClearItem callbacks;
    /// T is read from each item folder's config.json, and T1 is the entry type of the downloaded
    /// index.
    /// </summary>
    public abstract class BaseConfigItemsLoadingController<T, T1>
        where T : IConfigItem
        where T1 : IConfigItemDesription
    {
        /// <summary>
        /// Holds only items whose files checked out and that are not past due; LoadLocal replaces
        /// it, and CheckUpdates and remote removal edit it.
        /// </summary>
        public List<T> ItemsList { get; private set; }

        /// <summary>
        /// Item IDs, as strings, that were downloaded into the preparing folder but not yet moved
        /// into current; every change is followed by ConfigLoadingInfo.Save.
        /// </summary>
        protected abstract List<string> configInfo { get; }
        protected abstract string preparingFolderPath { get; }
        protected abstract string currentFolderPath { get; }
        protected abstract string oldFolderPath { get; }
        protected abstract string participationPath { get; }
        /// <summary>
        /// Used as the remote folder name: the index is fetched from path/path.json and each bundle
        /// from path/ID.
        /// </summary>
        protected abstract string path { get; }
        /// <summary>
        /// Invoked for each loaded item whose participation is ENROLLING; may be null, so calls use
        /// ?.Invoke.
        /// </summary>
        protected abstract Action<T> AddItem { get; }
        /// <summary>
        /// Invoked with an item ID whenever that item is replaced by a reload or removed because
        /// the server no longer lists it.
        /// </summary>
        protected abstract Action<int> ClearItem { get; }

        /// <summary>
        /// Participation data keyed by item ID, loaded once in LoadLocal and written back after
        /// each pass that can change it.
        /// </summary>
        protected Dictionary<int, ParticipateData> participations { get; set; }
        protected PersistenceManager participationPersistence;

        /// <summary>
        /// Nothing can subscribe before the constructor's LoadLocal runs, so items enrolled during
        /// construction do not raise it.
        /// </summary>
        public Action<T> OnItemAutoEnroll;

        private readonly bool autoEnrolling;

        /// <summary>
        /// Counts index download tries across retries; once it passes 3, LoadRemote gives up.
        /// </summary>
        private int configLoadAttempt;

        /// <summary>
        /// The order matters: promoting pending folders first lets LoadLocal read the newest
        /// copies, and LoadRemote runs last because it compares the index against ItemsList.
        /// </summary>
        public BaseConfigItemsLoadingController(bool autoEnrolling)
        {
            this.autoEnrolling = autoEnrolling;
            
            CheckLocalUpdates();

            LoadLocal();

            LoadRemote(
                loadedId =>
                {
                    // Recording the ID defers promotion to the next CheckUpdates call or the next
                    // construction.
                    configInfo.Add(loadedId.ToString());

                    ConfigLoadingInfo.Save();

                    // Without auto-enrolling, a new bundle waits in the preparing folder until
                    // CheckUpdates is called or the next startup.
                    if (autoEnrolling)
                    {
                        ProtocolPolicy.Log($"BaseConfigItemsLoadingController:: Auto Enrolling new {path}");
                        CheckUpdates();
                    }
                }
            );
        }

        /// <summary>
        /// Items that parsed but were past due; LoadRemote deletes their folders once the server
        /// index no longer lists them. The field initializer runs before the constructor body, so
        /// the list exists when LoadLocal fills it.
        /// </summary>
        private List<T> pastDueList = new List<T>();
        
        /// <summary>
        /// Promotes pending folders, drops the in-memory copy of each promoted ID and calls
        /// ClearItem for it, then reloads only those folders and saves participations.
        /// </summary>
        public void CheckUpdates()
        {
            List<string> updatedItemsList = CheckLocalUpdates();

            if (updatedItemsList.Count > 0)
            {
                foreach (var item in updatedItemsList)
                {
                    // Item folders must be named by their numeric ID, for example ".../current/42"
                    // gives 42; a non-numeric name makes int.Parse throw.
                    int itemId = int.Parse(Path.GetFileName(item));

                    T itemUpdated = ItemsList.Find(x => x.Id == itemId);
                    
                    if (itemUpdated != null)
                    {
                        ItemsList.Remove(itemUpdated);
                    }

                    // Called even when no in-memory copy existed, so listeners see a clear for
                    // every promoted ID.
                    ClearItem?.Invoke(itemId);
                }

                HandleItemsList(updatedItemsList);

                participationPersistence.Save(participations);
            }
        }
        
        /// <summary>
        /// For each pending ID it deletes old/ID, moves current/ID to old/ID and moves preparing/ID
        /// to current/ID, then returns the current paths. For ID "7" the result holds
        /// currentFolderPath + "/7". With nothing pending it returns an empty list and saves
        /// nothing.
        /// </summary>
        private List<string> CheckLocalUpdates()
        {
            List<string> clearedItemList = new List<string>();

            if (configInfo.Count > 0)
            {
                var pathNew = preparingFolderPath + "/";
                var pathCurrent = currentFolderPath + "/";
                var pathOld = oldFolderPath + "/";

                foreach (var itemId in configInfo)
                {
                    FileUtils.DirectoryDelete(pathOld + itemId);
                    FileUtils.DirectoryMove(pathCurrent + itemId, pathOld + itemId, true);
                    FileUtils.DirectoryMove(pathNew + itemId, pathCurrent + itemId, true);
                    clearedItemList.Add(pathCurrent + itemId);
                }
                
                // Cleared and saved only after every folder has moved.
                configInfo.Clear();
                
                ConfigLoadingInfo.Save();
            }

            return clearedItemList;
        }

        private void LoadLocal()
        {
            // Participations load with an empty dictionary as the default, so a first run starts
            // with no entries.
            participationPersistence = new PersistenceManager(participationPath, TGSettings.Load().AppId);
            participations = participationPersistence.Load(new Dictionary<int, ParticipateData>());
            
            ItemsList = new List<T>();
            
            if (Directory.Exists(currentFolderPath))
            {
                List<string> updatedItemsList = new List<string>();
                
                var itemsDirectories = Directory.GetDirectories(currentFolderPath).ToList();

                // The first pass returns folders that failed and were rolled back to their old
                // copy. The second pass reads those restored copies; if one fails again there is
                // no old copy left, so it is just deleted.
                updatedItemsList = HandleItemsList(itemsDirectories);

                if (updatedItemsList.Count > 0)
                {
                    HandleItemsList(updatedItemsList);
                }
                
                participationPersistence.Save(participations);
            }
        }

        /// <summary>
        /// For each folder, checks manifest.json, every file it lists and config.json. Any failure
        /// rolls the folder back through UndoApplyingItem and returns its path when an old copy was
        /// restored. Good items get their saved participation and file map; past-due items go to
        /// pastDueList; the rest join ItemsList and may be enrolled.
        /// </summary>
        private List<string> HandleItemsList(List<string> paths)
        {
            List<string> updatedItemsList = new List<string>();

            foreach (var path in paths)
            {
                // The folder name is the item ID used for rollback.
                var itemId = Path.GetFileName(path);

                var itemManifestManager = new BundlePersistenceManager(path + "/manifest.json", TGSettings.Load().AppId);
                var manifestStr = itemManifestManager.Load(string.Empty);
                if (string.IsNullOrEmpty(manifestStr))
                {
                    ProtocolPolicy.LogWarning($"BaseConfigItemsLoadingController:: LoadLocal {this.path}: Manifest not founded. Files was changed. Remove bad {this.path}.");

                    if (UndoApplyingItem(itemId))
                    {
                        updatedItemsList.Add(path);
                    }

                    continue;
                }

                TGBundle.BundleManifest manifest;

                try
                {
                    manifest = Newtonsoft.Json.Linq.JToken.Parse(manifestStr).ToObject<TGBundle.BundleManifest>();
                }
                catch (Exception)
                {
                    ProtocolPolicy.LogWarning($"BaseConfigItemsLoadingController:: HandleItemsList. Parse manifest failed");

                    if (UndoApplyingItem(itemId))
                    {
                        updatedItemsList.Add(path);
                    }

                    continue;
                }

                bool needReload = false;
                // Maps each manifest location to its full path, for example "a.png" to
                // ".../7/a.png"; the first missing file stops the check.
                Dictionary<string, string> files = new Dictionary<string, string>();
                foreach (var manifestFile in manifest.Files)
                {
                    var loc = path + "/" + manifestFile.Location;
                    if (!FileUtils.FileExists(loc))
                    {
                        ProtocolPolicy.LogWarning($"BaseConfigItemsLoadingController:: LoadLocal {this.path}: Files was changed. Remove bad {this.path}.");

                        needReload = true;
                        break;
                    }

                    files[manifestFile.Location] = loc;
                }

                if (needReload)
                {
                    if (UndoApplyingItem(itemId))
                    {
                        updatedItemsList.Add(path);
                    }

                    continue;
                }

                var itemConfigManager = new BundlePersistenceManager(path + "/config.json", TGSettings.Load().AppId);
                var configItemStr = itemConfigManager.Load(string.Empty);
                if (string.IsNullOrEmpty(configItemStr))
                {
                    ProtocolPolicy.LogError($"BaseConfigItemsLoadingController:: Item Reading error.");
                    
                    if (UndoApplyingItem(itemId))
                    {
                        updatedItemsList.Add(path);
                    }

                    continue;
                }

                T item;

                try
                {
                    item = ProtocolPolicy.Json.Deserialize<T>(configItemStr);
                }
                catch (Exception)
                {
                    ProtocolPolicy.LogWarning($"BaseConfigItemsLoadingController:: HandleItemsList. Parse item config failed");

                    if (UndoApplyingItem(itemId))
                    {
                        updatedItemsList.Add(path);
                    }

                    continue;
                }

                // Saved participation is applied before the past-due and state checks below, so
                // those see the stored state.
                if (participations.ContainsKey(item.Id))
                {
                    item.LoadParticipation(participations[item.Id]);
                }

                // Set before CheckPastDue, so past-due items also carry their file map.
                item.Files = files;

                if (item.CheckPastDue())
                {
                    ProtocolPolicy.Log($"BaseConfigItemsLoadingController:: Item past due.");
                    pastDueList.Add(item);
                    continue;
                }
                
                ItemsList.Add(item);

                // Recomputed against ItemsList, which already includes this item and any added
                // before it, so the result can depend on folder order.
                if (item.Participation == ParticipationEnum.NOT_AVAILABLE || item.Participation == ParticipationEnum.NOT_DEFINED)
                {
                    item.UpdateParticipation(ItemsList.Select(x => (IConfigItem)x).ToList());
                    // Written back so the next participationPersistence.Save keeps the computed
                    // state.
                    participations[item.Id] = item.GetParticipationData();
                }

                // Checked after the recompute above, so an item that has just become ENROLLING is
                // enrolled in the same pass.
                if (item.Participation == ParticipationEnum.ENROLLING)
                {
                    AddItem?.Invoke(item);

                    if (autoEnrolling)
                    {
                        OnItemAutoEnroll?.Invoke(item);
                    }
                }
            }

            return updatedItemsList;
        }
        
        /// <summary>
        /// Always deletes the current copy. It returns true only when an old copy existed and was
        /// moved back, telling the caller to read that folder again.
        /// </summary>
        private bool UndoApplyingItem(string itemId)
        {
            var currentPath = currentFolderPath + "/" + itemId;
            
            var oldPath = oldFolderPath + "/" + itemId;

            FileUtils.DirectoryDelete(currentPath);
            
            if (Directory.Exists(oldPath))
            {
                //undo applying
                FileUtils.DirectoryMove(oldPath, currentPath, true);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Fetches the index and retries by calling itself from the callback on any failure; for
        /// example, after three failed tries the fourth call logs and returns without downloading.
        /// </summary>
        private void LoadRemote(Action<int> onLoadingComplete)
        {
            configLoadAttempt ++;

            var configPath = path + "/" + path + ".json";

            if (configLoadAttempt > 3)
            {
                ProtocolPolicy.LogWarning($"BaseConfigItemsLoadingController:: Config file of {path} not loaded 3 time in a row. Loading stopped.");
                return;
            }

            TGFileLoader.DownloadBytes(configPath, null,
                (result, exception) =>
                {
                    if (exception != null || result == null || result.Length == 0)
                    {
                        LoadRemote(onLoadingComplete);
                        return;
                    }

                    try
                    {
                        var content = Encoding.UTF8.GetString(result);
                        var itemDescriptions = ProtocolPolicy.Json.Deserialize<List<T1>>(content);

                        // Drops prepared folders whose ID no longer appears in the index.
                        if (Directory.Exists(preparingFolderPath))
                        {
                            var preparingItems = Directory.GetDirectories(preparingFolderPath);

                            foreach (var item in preparingItems)
                            {
                                var id = item.Remove(0, preparingFolderPath.Length);

                                if (itemDescriptions.All(x => x.ID.ToString() != id))
                                {
                                    FileUtils.DirectoryDelete(item);
                                }
                            }
                        }

                        List<T1> itemsToLoad = new List<T1>();

                        foreach (var itemDescription in itemDescriptions)
                        {
                            var upToDate = false;

                            foreach (var item in ItemsList)
                            {
                                if (item.Id == itemDescription.ID)
                                {
                                    // An item counts as current when it has no Updated value or
                                    // Updated is at least one minute after the index's UpdatedAt.
                                    // With UpdatedAt at 10:00, a local 10:00:30 reloads and 10:01
                                    // does not. IDs not in ItemsList, past-due ones included,
                                    // always load unless the index marks them past due.
                                    upToDate = item.Updated == null || item.Updated >= itemDescription.UpdatedAt + TimeSpan.FromMinutes(1);
                                    break;
                                }
                            }

                            if (upToDate || itemDescription.IsPastDue()) continue;

                            itemsToLoad.Add(itemDescription);
                        }

                        if (itemsToLoad.Count != 0)
                        {
                            // Downloads run one after another in a coroutine, so the steps below
                            // run before any bundle finishes.
                            GlobalCoroutiner.StartGlobalCoroutine(LoadRemote(itemsToLoad, onLoadingComplete));
                        }
                        
                        var dirtyFlag = false;

                        // Runs backwards so RemoveAt does not shift items still to be checked; an
                        // item whose OnRemovedFromServer returns false stays.
                        for (var i = ItemsList.Count - 1; i >= 0; i--)
                        {
                            var item = ItemsList[i];

                            if (itemDescriptions.All(x => x.ID != item.Id))
                            {
                                if (!item.OnRemovedFromServer()) continue;

                                participations[item.Id] = item.GetParticipationData();
                                dirtyFlag = true;

                                ItemsList.RemoveAt(i);
                                
                                ClearItem?.Invoke(item.Id);
                            }
                        }

                        if (dirtyFlag)
                        {
                            participationPersistence.Save(participations);
                        }

                        foreach (var pastDue in pastDueList)
                        {
                            // A past-due item's folders are kept while the index still lists it.
                            if (itemDescriptions.All(x => x.ID != pastDue.Id))
                            {
                                FileUtils.DirectoryDelete($"{currentFolderPath}/{pastDue.Id}");
                                FileUtils.DirectoryDelete($"{oldFolderPath}/{pastDue.Id}");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception here, including a bad index, counts as another attempt.
                        LoadRemote(onLoadingComplete);
                    }
                }
            );
        }
        /// <summary>
        /// Starts one bundle at a time and yields each frame until its OnSuccess sets done before
        /// moving to the next.
        /// </summary>
        private IEnumerator LoadRemote(List<T1> itemsToLoad, Action<int> onLoadingComplete)
        {
            foreach (var item in itemsToLoad)
            {
                var bundle = new TGBundle(path + "/" + item.ID, 3);
                bool done = false;
                
                bundle.OnSuccess += update =>
                {
                    ProtocolPolicy.Log($"BaseConfigItemsLoadingController:: TGBundle {path} {item.ID} SUCCESS! {(update ? string.Empty : "(skipped)")}");

                    // Only bundles that report an update are passed on to be recorded in
                    // configInfo.
                    if (update) onLoadingComplete(item.ID);

                    done = true;
                };
                
                bundle.Start(null);
                
                while (!done)
                {
                    yield return null;
                }
            }
        }
    }
}
