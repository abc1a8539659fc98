/*
 * Holds a photo texture and its date together with either the inventory item or the NPC action it
 * shows. The constructor used decides which one is set, and the other stays null.
 */
using System;
using UnityEngine;

public class NpcPhotoData
{
	public NpcPhotoData(Texture2D photo, InventoryItem item, DateTime date)
	{
		this.Photo = photo;
		this.Object = item;
		this.Date = date;
	}

	public NpcPhotoData(Texture2D photo, NPCAction action, DateTime date)
	{
		this.Photo = photo;
		this.Action = action;
		this.Date = date;
	}

	public Texture2D Photo
	{
		get;
		private set;
	}

	public NPCAction Action
	{
		get;
		private set;
	}

	public InventoryItem Object
	{
		get;
		private set;
	}

	public DateTime Date
	{
		get;
		private set;
	}
}
