/*
 * Wraps Steam platform services for the game: the local user, app identity, achievements, and file
 * storage that can mirror to Steam Cloud. init must run first. It fills the user list and product
 * strings from Steam, or with placeholder values when Steam did not initialize, and every user
 * property reads the first list entry. Achievement calls look up descriptors in the game's
 * achievement table and forward their Steam ids, catching exceptions so Steam failures stay inside
 * this class. File methods work on local paths, use only the file's name as the cloud key, and log
 * through logFileOp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InControl;
using Steamworks;
using Steamworks.Swing;
using UnityEngine;
using TextureUtility = Swing.TextureUtility;

namespace ZaltaTia.Seasons
{
    public class PlatformManager
    {
        #region User Class

        /// <summary>
        /// Identity of a platform user. Equality, hashing and the == operators use commonId alone,
        /// so two values with the same id but a different name or picture compare equal.
        /// </summary>
        public struct User : IEquatable<User>
        {
            /// <summary>
            /// Placeholder user with a magenta texture and the same text for id and name.
            /// </summary>
            public static readonly User dummyUser = new User("<dummy user>", "<dummy user>", TextureUtility.magentaTexture);

            #region Fields

            public readonly string commonId;
            public readonly string name;
            public readonly Texture2D picture;

            /// <summary>
            /// The shown constructor always sets this to null.
            /// </summary>
            readonly object platformData;

            /// <summary>
            /// The constructor sets this to the id.
            /// </summary>
            public readonly string debugString;

            #endregion

            public User(string _id, string _name, Texture2D _picture)
            {
                commonId = _id;
                name = _name;
                picture = _picture;
                platformData = null;
                debugString = _id;
            }

            #region IEquatable<User> Members

            public bool Equals(User other)
            {
                // string.Equals accepts null ids, so two default(User) values are equal.
                return string.Equals(commonId, other.commonId);
            }

            #endregion

            #region Object Methods

            public override bool Equals(object obj)
            {
                // A null object or any non-User is never equal.
                if(ReferenceEquals(null, obj)) return false;
                return obj is User && Equals((User)obj);
            }

            public override int GetHashCode()
            {
                return commonId.GetHashCode();
            }

            public static bool operator ==(User left, User right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(User left, User right)
            {
                return !left.Equals(right);
            }

            #endregion
        }

        #endregion

        #region AchievementSnapshot Class

        /// <summary>
        /// Values are read from Steam once, in the constructor, and do not follow later changes.
        /// </summary>
        public struct AchievementSnapshot
        {
            public readonly string id;
            public readonly string title;
            public readonly bool achieved;

            /// <summary>
            /// Takes an index from 0 to GetNumAchievements minus one. The API name found for it is
            /// then used to fetch the display name and the achieved flag.
            /// </summary>
            public AchievementSnapshot(uint _steamAchievementIndex)
            {
                id = SteamUserStats.GetAchievementName(_steamAchievementIndex);
                title = SteamUserStats.GetAchievementDisplayAttribute(id, "name");
                SteamUserStats.GetAchievement(id, out achieved);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Rebuilt in place by refreshAchievementSnapshots, so holders of this reference see the
        /// new contents.
        /// </summary>
        public readonly List<AchievementSnapshot> achievementSnapshots = new List<AchievementSnapshot>();
        /// <summary>
        /// Empty until init adds one entry. The user properties index position 0 and throw
        /// ArgumentOutOfRangeException before that.
        /// </summary>
        readonly List<User> m_users = new List<User>();

        #endregion

        #region Events

        /// <summary>
        /// Callers assign or combine delegates. The callOn helpers log the event name and invoke
        /// the delegate only when something is subscribed.
        /// </summary>
        public Action onEngagedUserChanged;
        public Action onEngagedUserSignedOut;
        public Action onCurrentUserChanged;
        public Action onUserInfoChanged;
        public Action onAchievementSnapshotsRefreshed;

        void callOnEngagedUserChanged()
        {
            InGameLog.log("[PlatformManager] onEngagedUserChanged");
            if(onEngagedUserChanged != null) onEngagedUserChanged();
        }

        void callOnEngagedUserSignedOut()
        {
            InGameLog.log("[PlatformManager] onEngagedUserSignedOut");
            if(onEngagedUserSignedOut != null) onEngagedUserSignedOut();
        }

        void callOnCurrentUserChanged()
        {
            InGameLog.log("[PlatformManager] onCurrentUserChanged");
            if(onCurrentUserChanged != null) onCurrentUserChanged();
        }

        void callOnUserInfoChanged()
        {
            InGameLog.log("onUserInfoChanged");
            if(onUserInfoChanged != null) onUserInfoChanged();
        }

        #endregion

        #region Public Methods

        public bool updateWaitForUserEngagement()
        {
            // True only on the frame a button on the active gamepad goes down, so callers must
            // poll it every frame.
            return Manager.gamepadActive.AnyButton.WasPressed;
        }

        public void validateAchievement(AchievementId _id)
        {
            // When the table yields null for the id, nothing happens.
            var achievement = Manager.data.achievementTable[_id];
            if(achievement != null) validateAchievement(achievement);
        }

        public void clearAchievement(AchievementId _id)
        {
            var achievement = Manager.data.achievementTable[_id];
            if(achievement != null) clearAchievement(achievement);
        }

        public void clearAllAchievements()
        {
            // Clears each achievement in the table one by one, each with its own exception guard.
            foreach(var a in Manager.data.achievementTable.achievements)
            {
                clearAchievement(a);
            }
        }

        public void incrementHeroStat(HeroStat _stat)
        {
        }

        static void log(string _format, params object[] _args)
        {
            InGameLog.log(_format, _args);
        }

        #endregion

        #region Init

        /// <summary>
        /// initUsers runs before initApp. Both check Manager.steam.isInit themselves, so init also
        /// completes without Steam, using placeholder values.
        /// </summary>
        public void init()
        {
            initUsers();
            initApp();
        }

        void initApp()
        {
            if(!Manager.steam.isInit)
            {
                // Both properties get the same placeholder text.
                productID = this.productName = "<SteamAPI not initialized>";
                return;
            }

            var appId = SteamUtils.GetAppID();
            // The numeric app id as decimal text.
            productID = appId.ToString();

            string productName;
            // The name is fetched into a buffer of at most 256 characters.
            SteamAppList.GetAppName(appId, out productName, 256);
            this.productName = productName;
        }

        public string productID { get; private set; }
        public string productName { get; private set; }

        void initUsers()
        {
            if(!Manager.steam.isInit)
            {
                m_users.Add(new User("<SteamAPI not initialized>", "<SteamAPI not initialized>", TextureUtility.magentaTexture));
                return;
            }

            var id = SteamUser.GetSteamID();
            var name = SteamFriends.GetPersonaName();
            // Turns the user's medium avatar image handle into a texture via
            // SteamUtility.getImage.
            var texture =  SteamUtility.getImage(SteamFriends.GetMediumFriendAvatar(id));
            // The Steam ID's string form becomes commonId.
            var userInfo = new User(id.ToString(), name, texture);

            m_users.Add(userInfo);
        }

        #endregion

        #region User Methods

        public void requestSignIn()
        {
        }

        public void refreshUsersList()
        {
        }

        public bool hasSomeoneSignedIn
        {
            get { return true; }
        }

        public bool hasEngagedUser
        {
            get { return true; }
        }

        /// <summary>
        /// Every user property below returns this same single entry at index 0.
        /// </summary>
        public User engagedUser
        {
            get { return m_users[0]; }
        }

        public User engagedUserOrDummy
        {
            get { return m_users[0]; }
        }

        public bool hasAppCurrentUser
        {
            get { return true; }
        }

        public User appCurrentUser
        {
            get { return m_users[0]; }
        }

        public User appCurrentUserOrDummy
        {
            get { return m_users[0]; }
        }

        public List<User> users
        {
            get { return m_users; }
        }

        #endregion

        #region Stats/Achievements

        void validateAchievement(AchievementDescriptor _achievement)
        {
            log("validateAchievement '{0}'", _achievement.id_Steam);
            // Exceptions are caught and dropped, so a Steam failure does not reach callers.
            try
            {
                // SetAchievement changes the local stats; StoreStats then sends them to Steam.
                SteamUserStats.SetAchievement(_achievement.id_Steam);
                SteamUserStats.StoreStats();
            }
            catch(Exception)
            {
            }
        }

        void clearAchievement(AchievementDescriptor _achievement)
        {
            log("clearAchievement '{0}'", _achievement.id_Steam);
            try
            {
                SteamUserStats.ClearAchievement(_achievement.id_Steam);
            }
            catch(Exception)
            {
            }
        }

        public void displayAchievementUI()
        {
            log("displayAchievementUI");

            try
            {
                // Opens the Steam overlay on its achievements page.
                SteamFriends.ActivateGameOverlay("Achievements");
            }
            catch(Exception)
            {
            }
        }

        public void refreshAchievementSnapshots()
        {
            log("refreshAchievementSnapshots");

            try
            {
                // The list is cleared before querying. If Steam throws midway, it holds only the
                // snapshots made so far and the event does not fire.
                achievementSnapshots.Clear();
                var numAchievements = SteamUserStats.GetNumAchievements();
                for(uint i = 0, len = numAchievements; i < len; i++)
                {
                    achievementSnapshots.Add(new AchievementSnapshot(i));
                }

                // Fires only after every index from 0 to the count minus one has been added.
                if(onAchievementSnapshotsRefreshed != null) onAchievementSnapshotsRefreshed();
            }
            catch(Exception)
            {
            }
        }

        #endregion

        #region Rich Presence

        public void setRichPresenceRegion(RegionId _regionId)
        {
        }

        #endregion

        #region Leaderboards

        public void setGameProgress(float _completionPercent)
        {
            log("TODO setGameProgress {0:p0}", _completionPercent);
        }

        #endregion Leaderboards

        #region Cloud File IO

        public bool getFromCloud(string _filePath)
        {
            return getFromCloud(new FileInfo(_filePath));
        }

        public bool getFromCloud(FileInfo _file)
        {
            logFileOp(LogType.Log, "getting file from cloud '{0}'", _file.FullName);

            byte[] content;
            // Only the file name is the cloud key, so paths in different folders with the same
            // name map to one cloud entry; a missing cloud file is not logged.
            var success = SteamCloud.read(_file.Name, out content, false);
            if(success) // if found in cloud
            {
                // Creates the parent folder if needed, then overwrites the local file with the
                // cloud bytes. On failure the local file is left as it was.
                _file.Directory.Create();
                _file.writeAllBytes(content);
            }

            return success;
        }

        public bool readAllText(string _filePath, out string _content, bool _alsoReadFromCloud)
        {
            return readAllText(new FileInfo(_filePath), out _content, _alsoReadFromCloud);
        }

        public bool readAllText(FileInfo _file, out string _content, bool _alsoReadFromCloud)
        {
            logFileOp(LogType.Log, "reading file '{0}'", _file.FullName);

            // When asked, a cloud copy replaces the local file first, so the text read below is
            // the cloud version whenever one exists.
            if(_alsoReadFromCloud)
            {
                byte[] content;
                var success = SteamCloud.read(_file.Name, out content, false);
                if(success) // if found in cloud
                {
                    _file.Directory.Create();
                    _file.writeAllBytes(content);
                }
            }

            // FileInfo caches its state; Refresh lets Exists see a file just written from the
            // cloud.
            _file.Refresh();
            if(!_file.Exists)
            {
                // A missing file yields false and null content rather than an exception.
                _content = null;
                return false;
            }

            _content = _file.readAllText();
            return true;
        }

        public void writeAllText(string _filePath, string _content, bool _alsoSaveToCloud)
        {
            writeAllText(new FileInfo(_filePath), _content, _alsoSaveToCloud);
        }

        public void writeAllText(FileInfo _file, string _content, bool _alsoSaveToCloud)
        {
            logFileOp(LogType.Log, "writing file '{0}'", _file.FullName);

            _file.Directory.Create();
            // The local write always happens. The cloud upload then reads the bytes back from
            // disk, so both copies match.
            _file.writeAllText(_content);

            if(_alsoSaveToCloud)
            {
                // A cloud failure is only logged; this method has no return value to report it.
                SteamCloud.write(_file.Name, _file.readAllBytes());
            }
        }

        public void delete(string _filePath, bool _alsoDeleteFromCloud)
        {
            delete(new FileInfo(_filePath), _alsoDeleteFromCloud);
        }

        public void delete(FileInfo _file, bool _alsoDeleteFromCloud)
        {
            logFileOp(LogType.Log, "deleting file '{0}'", _file.FullName);

            // FileInfo.Delete does nothing when the local file is absent, so the cloud step still
            // runs.
            _file.Delete();

            if(_alsoDeleteFromCloud)
            {
                // Passes false, so a file missing from the cloud is not logged as an error.
                SteamCloud.delete(_file.Name, false);
            }
        }

        public static void logFileOp(LogType _logType, string _format, params object[] _args)
        {
            // Plain log entries are dropped unless AppOptions.logFileOperations is on. Warnings
            // and errors always pass, prefixed with [FILE].
            if(!AppOptions.logFileOperations && _logType == LogType.Log) return;
            DebugExt.LogFormat(_logType, "[FILE] " + _format, _args);
        }

        /// <summary>
        /// Thin wrapper over SteamRemoteStorage. Each call catches exceptions, logs them, and
        /// reports failure as false.
        /// </summary>
        static class SteamCloud
        {
            #region File I/O

            public static bool read(string _cloudFileName, out byte[] _fileContent, bool _warnIfNotExists = true)
            {
                try
                {
                    if(!SteamRemoteStorage.FileExists(_cloudFileName))
                    {
                        if(_warnIfNotExists) PlatformManager.logFileOp(LogType.Error, "SteamCloud.Read ERROR: '{0}' not found", _cloudFileName);
                        _fileContent = null;
                        return false;
                    }

                    // Allocates a buffer of the reported size and asks for that many bytes. The
                    // result is true only when all were read: e.g. 1000 of 1024 logs an error and
                    // returns false, while _fileContent still holds the partly filled buffer.
                    var filesize = SteamRemoteStorage.GetFileSize(_cloudFileName);
                    _fileContent = new byte[filesize];
                    var readbytes = SteamRemoteStorage.FileRead(_cloudFileName, _fileContent, filesize);
                    if(readbytes == filesize) logFileOp(LogType.Log, "SteamCloud.Read OK: '{0}', {1} bytes", _cloudFileName, filesize);
                    else logFileOp(LogType.Error, "SteamCloud.Read ERROR: '{0}', read {1}/{2} bytes", _cloudFileName, readbytes, filesize);

                    return readbytes == filesize;
                }
                catch(Exception exc)
                {
                    PlatformManager.logFileOp(LogType.Error, "SteamCloud.Read EXCEPTION: '{0}'\n{1}", _cloudFileName, exc);
                    _fileContent = null;
                    return false;
                }
            }

            public static bool write(string _cloudFileName, byte[] _fileContent)
            {
                try
                {
                    // Uploads the whole array in one call under the given name.
                    var success = SteamRemoteStorage.FileWrite(_cloudFileName, _fileContent, _fileContent.Length);
                    if(success) logFileOp(LogType.Log, "SteamCloud.Write OK: '{0}'", _cloudFileName);
                    else logFileOp(LogType.Error, "SteamCloud.Write ERROR: '{0}'", _cloudFileName);

                    return success;
                }
                catch(Exception exc)
                {
                    PlatformManager.logFileOp(LogType.Error, "SteamCloud.Write EXCEPTION: '{0}'\n{1}", _cloudFileName, exc);
                    return false;
                }
            }

            public static bool delete(string _cloudFileName, bool _warnIfNotExists = true)
            {
                try
                {
                    // Checks existence first, so a missing file returns false without calling
                    // FileDelete, logging an error only when _warnIfNotExists is set.
                    if(!SteamRemoteStorage.FileExists(_cloudFileName))
                    {
                        if(_warnIfNotExists) PlatformManager.logFileOp(LogType.Error, "SteamCloud.Delete ERROR: '{0}' not found", _cloudFileName);
                        return false;
                    }

                    var success = SteamRemoteStorage.FileDelete(_cloudFileName);
                    if(success) logFileOp(LogType.Log, "SteamCloud.Delete OK: '{0}'", _cloudFileName);
                    else logFileOp(LogType.Error, "SteamCloud.Delete ERROR: '{0}'", _cloudFileName);

                    return success;
                }
                catch(Exception exc)
                {
                    PlatformManager.logFileOp(LogType.Error, "SteamCloud.Delete EXCEPTION: '{0}'\n{1}", _cloudFileName, exc);
                    return false;
                }
            }

            #endregion
        }

        #endregion
    }
}
