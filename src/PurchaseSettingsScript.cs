/*
 * Scene component holding a PurchaseSettings reference, set from the inspector.
 */
using UnityEngine;
using FullInspector;
using System.Xml.Serialization;

public class PurchaseSettingsScript : MonoBehaviour
{
    public PurchaseSettings m_PurchaseSettings;
}
