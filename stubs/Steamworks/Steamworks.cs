// Stand-in for the Steamworks.NET platform service: no Steam client runs here, so Init answers false and every query answers "not available" (nothing found, nothing stored).
using System.Text;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint _value)
		{
			m_AppId = _value;
		}

		public override string ToString()
		{
			return m_AppId.ToString();
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public override string ToString()
		{
			return m_SteamID.ToString();
		}
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class Packsize
	{
		public static bool Test()
		{
			return true;
		}
	}

	public static class DllCheck
	{
		public static bool Test()
		{
			return true;
		}
	}

	public static class SteamAPI
	{
		/// <summary>
		/// Always false, so the caller is never told to quit and relaunch through Steam, as
		/// Steamworks.NET's real call can when the game starts outside Steam.
		/// </summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		public static bool Init()
		{
			return false;
		}

		public static void RunCallbacks()
		{
		}

		public static void Shutdown()
		{
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			// App id 0 here, where Steamworks.NET returns the id of the running game.
			return new AppId_t(0u);
		}

		/// <summary>Empty: there is no Steam UI language without a client.</summary>
		public static string GetSteamUILanguage()
		{
			return "";
		}

		/// <summary>False: no image is known without a client.</summary>
		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
		{
			pnWidth = pnHeight = 0u;
			return false;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
		{
			return false;
		}
	}

	public static class SteamAppList
	{
		public static int GetAppName(AppId_t nAppID, out string pchName, int cchNameMax)
		{
			pchName = null;
			return -1;
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			// The default id, with m_SteamID 0, where Steamworks.NET returns the signed-in user's
			// id.
			return new CSteamID();
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return "";
		}

		/// <summary>0: no avatar image.</summary>
		public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
		{
			return 0;
		}

		public static void ActivateGameOverlay(string pchDialog)
		{
		}
	}

	public static class SteamUserStats
	{
		public static uint GetNumAchievements()
		{
			return 0u;
		}

		public static string GetAchievementName(uint iAchievement)
		{
			return "";
		}

		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			return "";
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			return false;
		}

		public static bool SetAchievement(string pchName)
		{
			return false;
		}

		public static bool ClearAchievement(string pchName)
		{
			return false;
		}

		public static bool StoreStats()
		{
			return false;
		}
	}

	public static class SteamRemoteStorage
	{
		public static bool FileExists(string pchFile)
		{
			return false;
		}

		public static int GetFileSize(string pchFile)
		{
			return 0;
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			return 0;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			return false;
		}

		public static bool FileDelete(string pchFile)
		{
			return false;
		}
	}
}
