/*
 * Google Play Games back end for the cloud base class. Each save and load first opens the named
 * saved game from the network, then reads its bytes or commits new ones. Every failure path,
 * including being signed out, ends in a completion call with success false. The casts to
 * PlayGamesPlatform need that platform to be the active social platform.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class CloudSaveAndroid : CloudSave
{
	public CloudSaveAndroid(ICloudSaveCallback callback) : base(callback) {}

	public static bool Authenticated
	{
		// Signed-in state of the active social platform's local user; the Android behaviour script
		// also polls it.
		get { return Social.Active.localUser.authenticated; }
	}

	protected override void DoLoad(string savename)
	{
		// Opens keeping the original copy on conflicts, then reads the bytes in a second
		// asynchronous step.
		if (Authenticated)
		{
			((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
				savename,
				DataSource.ReadNetworkOnly,
				ConflictResolutionStrategy.UseOriginal,
				delegate(SavedGameRequestStatus status, ISavedGameMetadata game)
				{
					if (status == SavedGameRequestStatus.Success)
					{
						((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, delegate(SavedGameRequestStatus read_status, byte[] data)
						{ SavedGameLoaded(savename, read_status, data); });
					}
					else
					{
						Debug.LogWarning("Error loading game: " + status);
						OnLoadComplete(savename, false, null);
					}
				});
		}
		else
		{
			UnityEngine.Debug.LogError("CloudSave: Not authenticated");
			OnLoadComplete(savename, false, null);
		}
	}

	/// <summary>
	/// On a read failure the data is still passed on, but with success false, so the manager
	/// ignores it.
	/// </summary>
	public void SavedGameLoaded(string savename, SavedGameRequestStatus status, byte[] data)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			Debug.Log("SaveGameLoaded, success=" + status);
			OnLoadComplete(savename, true, data);
		}
		else
		{
			Debug.LogWarning("Error reading game: " + status);
			OnLoadComplete(savename, false, data);
		}
	}

	/// <summary>
	/// Opens with unmerged conflict resolution before the new bytes are committed.
	/// </summary>
	protected override void DoSave(string savename, byte[] data)
	{
		if (Authenticated)
		{
			((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
				savename,
				DataSource.ReadNetworkOnly,
				ConflictResolutionStrategy.UseUnmerged,
				delegate(SavedGameRequestStatus status, ISavedGameMetadata game)
				{
					if (status == SavedGameRequestStatus.Success)
					{
						Commit(game, data);
					}
					else
					{
						Debug.LogError("CloudSave: Error opening game: " + status);
						OnSaveComplete(savename, false);
					}
				});
		}
		else
		{
			UnityEngine.Debug.LogError("CloudSave: Not authenticated");
			OnSaveComplete(savename, false);
		}
	}

	void Commit(ISavedGameMetadata game, byte[] data)
	{
		if (game == null)
		{
			UnityEngine.Debug.LogError("CloudSave: Game metadata is null");
			// With no metadata there is no file name, so the manager gets null and treats it as a
			// failed save.
			OnSaveComplete(null, false);
			return;
		}
		// The description carries the local time of the commit.
		SavedGameMetadataUpdate.Builder savedGameMetadataUpdate = new SavedGameMetadataUpdate.Builder().
			WithUpdatedDescription("Saved Game at " + DateTime.Now);

		SavedGameMetadataUpdate updatedMetadata = savedGameMetadataUpdate.Build();
		((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(game, updatedMetadata, data, OnCommitComplete);
	}

	private void OnCommitComplete(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		UnityEngine.Debug.LogError("Status: " + status + "  game: " + game);
		if (status == SavedGameRequestStatus.Success)
		{
			UnityEngine.Debug.Log("Game " + game.Description + " written");
			// The manager routes on this name, so it must match the name given to DoSave.
			OnSaveComplete(game.Filename, true);
		}
		else
		{
			Debug.LogWarning("CloudSave: Error saving game: " + status);
			OnSaveComplete(game != null ? game.Filename : null, false);
		}
	}

	public override bool IsEnabled()
	{
		return true;
	}
}
