// Stand-in for Google Play Games saved games (GooglePlayGames.BasicApi.SavedGame): each saved game is a file in a folder under
// Application.persistentDataPath; answers come on the game thread at the next frame, as the plugin's do.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// The plugin's enum also has a TimeoutError status, which this stub never gives.
    /// </summary>
    public enum SavedGameRequestStatus { Success, InternalError, AuthenticationError, BadInputError }

    public enum DataSource { ReadNetworkOnly }

    public enum ConflictResolutionStrategy { UseOriginal, UseUnmerged }

    public interface ISavedGameMetadata
    {
        /// <summary>
        /// Only Filename and Description exist here, while the plugin's metadata also carries
        /// IsOpen, the last-modified time, total played time and a cover image URL.
        /// </summary>
        string Filename { get; }
        string Description { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        internal readonly bool IsDescriptionUpdated;
        internal readonly string UpdatedDescription;

        SavedGameMetadataUpdate(bool isDescriptionUpdated, string updatedDescription)
        {
            IsDescriptionUpdated = isDescriptionUpdated;
            UpdatedDescription = updatedDescription;
        }

        /// <summary>
        /// Only a description can be set in this stub, while the plugin's builder also takes a PNG
        /// cover image and a played time.
        /// </summary>
        public struct Builder
        {
            bool m_DescriptionUpdated;
            string m_Description;

            public Builder WithUpdatedDescription(string description)
            {
                m_DescriptionUpdated = true;
                m_Description = description;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate(m_DescriptionUpdated, m_Description);
            }
        }
    }

    public sealed class SavedGameClient
    {
        // Blob <name>.bin and description <name>.txt of each saved game live in this folder under persistentDataPath.
        public const string FolderName = "PlayGamesSavedGames";

        static readonly Regex s_ValidName = new Regex(@"^[a-zA-Z0-9\-._~]{1,100}$");

        readonly ISocialPlatform m_Platform;
        readonly bool m_Enabled;

        internal SavedGameClient(ISocialPlatform platform, bool enabled)
        {
            m_Platform = platform;
            m_Enabled = enabled;
        }

        sealed class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
            public string Description { get; set; }
            public bool IsOpen;
            public SavedGameClient Owner;

            public override string ToString()
            {
                return "[SavedGame " + Filename + ": " + Description + "]";
            }
        }

        static string Folder
        {
            get { return Path.Combine(Application.persistentDataPath, FolderName); }
        }

        SavedGameRequestStatus Check()
        {
            if (!m_Enabled)
                return SavedGameRequestStatus.InternalError;
            if (!m_Platform.localUser.authenticated)
                return SavedGameRequestStatus.AuthenticationError;
            return SavedGameRequestStatus.Success;
        }

        Metadata OpenGame(ISavedGameMetadata metadata)
        {
            Metadata game = metadata as Metadata;
            return game != null && game.IsOpen && game.Owner == this ? game : null;
        }

        static void Log(string message)
        {
            if (PlayGamesPlatform.DebugLogEnabled)
                Debug.Log("PlayGames SavedGame: " + message);
        }

        /// <summary>
        /// source and resolutionStrategy are ignored here, since there is one local copy and so no
        /// conflict, whereas the plugin reads from the given source and resolves conflicts by the
        /// strategy.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            SavedGameRequestStatus status = Check();
            if (status == SavedGameRequestStatus.Success && (filename == null || !s_ValidName.IsMatch(filename)))
                status = SavedGameRequestStatus.BadInputError;
            Metadata game = null;
            if (status == SavedGameRequestStatus.Success)
            {
                string descriptionPath = Path.Combine(Folder, filename + ".txt");
                game = new Metadata
                {
                    Filename = filename,
                    Description = File.Exists(descriptionPath) ? File.ReadAllText(descriptionPath) : "",
                    IsOpen = true,
                    Owner = this
                };
            }
            Log("open " + filename + ": " + status);
            BuiltinSystems.RunOnGameThread(() => callback(status, game));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            SavedGameRequestStatus status = Check();
            Metadata game = OpenGame(metadata);
            if (status == SavedGameRequestStatus.Success && game == null)
                status = SavedGameRequestStatus.BadInputError;
            byte[] data = null;
            if (status == SavedGameRequestStatus.Success)
            {
                string blobPath = Path.Combine(Folder, game.Filename + ".bin");
                data = File.Exists(blobPath) ? File.ReadAllBytes(blobPath) : new byte[0];
            }
            Log("read " + (game != null ? game.Filename : "?") + ": " + status);
            BuiltinSystems.RunOnGameThread(() => completedCallback(status, data));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            SavedGameRequestStatus status = Check();
            Metadata game = OpenGame(metadata);
            if (status == SavedGameRequestStatus.Success && (game == null || updatedBinaryData == null))
                status = SavedGameRequestStatus.BadInputError;
            ISavedGameMetadata committed = metadata;
            if (status == SavedGameRequestStatus.Success)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(Path.Combine(Folder, game.Filename + ".bin"), updatedBinaryData);
                string description = game.Description;
                if (updateForMetadata.IsDescriptionUpdated)
                {
                    description = updateForMetadata.UpdatedDescription ?? "";
                    File.WriteAllText(Path.Combine(Folder, game.Filename + ".txt"), description);
                }
                game.IsOpen = false;
                committed = new Metadata { Filename = game.Filename, Description = description, Owner = this };
            }
            Log("commit " + (game != null ? game.Filename : "?") + ": " + status);
            BuiltinSystems.RunOnGameThread(() => callback(status, committed));
        }
    }
}
