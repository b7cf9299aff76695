// Stand-ins for Steamworks.NET, answering as on a machine where no Steam client runs: Init fails, nothing signs in, no callback fires.
namespace Steamworks
{
	public enum EResult { k_EResultOK = 1 }

	public struct AppId_t { public uint m_AppId; }
	public struct PublishedFileId_t { }
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t { public ulong m_nGameID; public string m_rgchAchievementName; }
	public struct RemoteStoragePublishedFileSubscribed_t { }
	public struct RemoteStoragePublishedFileUnsubscribed_t { }
	public struct ItemInstalled_t { }

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		public static Callback<T> Create(DispatchDelegate func) => new Callback<T>();
	}

	public static class SteamAPI
	{
		public static bool Init() => false;
		public static void RunCallbacks() { }
		public static void Shutdown() { }
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() => new AppId_t();
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() => false;
		public static bool StoreStats() => false;
		public static bool SetAchievement(string pchName) => false;
		public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
		public static uint GetNumAchievements() => 0;
		public static string GetAchievementName(uint iAchievement) => "";
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() => "";
		public static bool SetRichPresence(string pchKey, string pchValue) => false;
		public static void ActivateGameOverlayToWebPage(string pchURL) { }
	}

	public static class SteamUGC
	{
		public static uint GetNumSubscribedItems() => 0;
		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;
		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			punSizeOnDisk = 0; pchFolder = ""; punTimeStamp = 0;
			return false;
		}
	}
}
