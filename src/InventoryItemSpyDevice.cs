/*
 * Device item with a type and level, deriving straight from the base item and cloned through the
 * base helper.
 */
using System;
using UnityEngine;

public class InventoryItemSpyDevice : InventoryItemBase
{
    public enum DeviceType
    {
        Tap,
        Camera
    }

    public DeviceType Type;
    public int Level;

    public override InventoryItemBase Clone()
    {
        return this.Clone<InventoryItemSpyDevice>();
    }
}
