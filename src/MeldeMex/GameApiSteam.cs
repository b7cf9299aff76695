/*
 * Backs the game API with Steamworks when SteamAPI.Init succeeds, and with a generic user
 * otherwise. Steam answers requests asynchronously: results reach onUserStatsReceived and
 * onAchievementStored only while update runs RunCallbacks, so update must be called regularly and
 * destroy called last. Unlocked achievements are mirrored in a local set that both
 * unlockAchievement and the stats callback fill and that isAchievementUnlocked reads.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex {
	
public class GameApiSteam : GameApiGenericBase {
    private AppId_t mAppId;
    /// <summary>
    /// Gates the Steam calls. Only RunCallbacks in update and Shutdown in destroy run regardless of
    /// it.
    /// </summary>
    private bool mAvailable = false;
    
    protected Callback<ItemInstalled_t> mItemInstalled;
    protected Callback<RemoteStoragePublishedFileSubscribed_t> mItemSubscribed;
    protected Callback<RemoteStoragePublishedFileUnsubscribed_t> mItemUnsubscribed;

    /// <summary>
    /// Callback handles are held in fields so the registrations stay referenced for the object's
    /// lifetime.
    /// </summary>
    protected Callback<UserStatsReceived_t> mUserStatsReceived;
    protected Callback<UserAchievementStored_t> mAchievementStored;
    /// <summary>
    /// Holds ids unlocked this session, even when Steam is unavailable, plus those Steam reports as
    /// completed.
    /// </summary>
    private HashSet<string> mCompletedAchievements = new HashSet<string>();

    public GameApiSteam(ParamsSteam parameters) : base(parameters) {
        mAvailable = SteamAPI.Init();

        if (mAvailable) {
            mAppId = SteamUtils.GetAppID();
            Debug.Log("SteamWorks initialized, AppId: " + mAppId);
            
            // The request only starts the fetch; its result arrives later in onUserStatsReceived.
            if (!SteamUserStats.RequestCurrentStats()) {
                Debug.LogWarning("Failed requesting steam user stats");
            }
            
            mUserStatsReceived = Callback<UserStatsReceived_t>.Create(onUserStatsReceived);
            mAchievementStored = Callback<UserAchievementStored_t>.Create(onAchievementStored);
            mUser = new UserSteam(SteamFriends.GetPersonaName(), parameters.RegisteredFolders);
        } else {
            mUser = new UserGeneric(parameters.RegisteredFolders);
        }
    }

    public class ParamsSteam : Params {
        public ParamsSteam(string[] registeredFolders) : base(registeredFolders) { }
    }

    public override string getName() {
        return "Steam";
    }

    public override void unlockAchievement(string id) {
        checkReady();

        // The id is recorded before the availability check, so isAchievementUnlocked reports it
        // even when Steam never initialized.
        mCompletedAchievements.Add(id);

        if (mAvailable) {
            if (!SteamUserStats.SetAchievement(id)) {
                Debug.LogWarning("Failed to send achievement to steam: " + id);
            }
            // SetAchievement only changes the local copy. StoreStats uploads it, and the
            // confirmation arrives in onAchievementStored.
            if (!SteamUserStats.StoreStats()) {
                Debug.LogWarning("Faled to store stats");
            }
        } else {
            Debug.LogWarning("Steam not initialized, can not set achievement: " + id);
        }
    }

    public override bool isAchievementUnlocked(string id) {
        checkReady();
        return mCompletedAchievements.Contains(id);
    }

    protected override void setRichPresenceInternal(string id) {
        checkReady();

        if (mAvailable) {
            // Steam resolves a leading "#" as a localization token name, so id "InMenu" is sent as
            // "#InMenu".
            SteamFriends.SetRichPresence("steam_display", "#" + id);
        }
    }

    private void onUserStatsReceived(UserStatsReceived_t callback) {
        Debug.Log("Steam user stats received, game: " + callback.m_nGameID + ", status: " + callback.m_eResult);
        // Ignores stats callbacks for other game ids, and on failure leaves the set unchanged.
        if (callback.m_nGameID == mAppId.m_AppId) {
            if (callback.m_eResult == EResult.k_EResultOK) {
                uint numAchievements = SteamUserStats.GetNumAchievements();
                for (uint i = 0; i < numAchievements; i++) {
                    string name = SteamUserStats.GetAchievementName(i);
                    bool completed;
                    SteamUserStats.GetAchievement(name, out completed);
                    if (completed) {
                        mCompletedAchievements.Add(name);
                    }
                }
            }
        }
    }

    private void onAchievementStored(UserAchievementStored_t callback) {
        if (callback.m_nGameID == mAppId.m_AppId) {
            Debug.Log("Steam achievement stored: " + callback.m_rgchAchievementName);
        }
    }

    public override bool isCommunityContentEnabled() {
        return true;
    }

    public override bool isWorkshopEnabled() {
        return true;
    }

    public override List<string> getWorkshopItems() {
        // Returns null when Steam is unavailable, as distinct from an empty list when nothing is
        // installed.
        if (!mAvailable) {
            return null;
        }

        int itemsSubscribed = (int)SteamUGC.GetNumSubscribedItems();
        // The buffer has at least 256 slots: with 3 subscriptions it has 256 and 3 are retrieved,
        // and with 300 it has 300. The loop uses the count actually written.
        PublishedFileId_t[] items = new PublishedFileId_t[Mathf.Max(itemsSubscribed, 256)];
        List<string> result = new List<string>();
        int itemsRetrieved = (int)SteamUGC.GetSubscribedItems(items, (uint)items.Length);

        for (int i = 0; i < itemsRetrieved; i++) {
            string folder = null;
            // hack for removing unused variable warnings.
            ulong sizeOnDisk = 0;
            uint timestamp = 0;
            // Only items with install info are listed, so the result can hold fewer folders than
            // there are subscriptions. The value 4096 caps the folder path buffer.
            if (SteamUGC.GetItemInstallInfo(items[i], out sizeOnDisk, out folder, 4096, out timestamp)) {
                result.Add(folder);
            }
        }

        return result;
    }

    public override void openWorkshop(string tag) {
        if (mAvailable) {
            string page = "https://steamcommunity.com/app/" + mAppId + "/workshop/";
            // A null tag opens the app's general workshop page; otherwise the browse page is
            // filtered to that tag.
            if (tag != null) {
                page = "http://steamcommunity.com/workshop/browse/?appid=" + mAppId + "&requiredtags[]=" + tag;
            }
            SteamFriends.ActivateGameOverlayToWebPage(page);
        }
    }

    public override void update(float timeStep) {
        SteamAPI.RunCallbacks();
        base.update(timeStep);
    }

    public override void destroy() {
        SteamAPI.Shutdown();
        Debug.Log("Shutting down steam");

        base.destroy();
    }

    public bool isSteamAvailable() {
        return mAvailable;
    }
}

}
