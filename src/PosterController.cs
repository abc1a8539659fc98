/*
 * Holds at most one wall poster and saves it by asset name. AddPoster spawns the poster's prefab
 * under Content at its origin, and TakePoster destroys Content's first child, so Content is
 * expected to hold only the poster. Icon needs a poster to be present.
 */
using UnityEngine;
using System.Linq;

public class PosterController : MonoBehaviour, SaveLoadHandler {
  public GameObject Content;

  private InventoryItemFurniture m_Poster;

  #region SaveLoadHandler implementation

  void SaveLoadHandler.OnSave(System.Collections.Generic.Queue<object> data) {
    if (IsEmpty()) {
      // The literal string "null" marks an empty frame, and OnLoad checks for it.
      data.Enqueue("null");
    } else {
      data.Enqueue(m_Poster.name);
    }
  }

  void SaveLoadHandler.OnLoad(System.Collections.Generic.Queue<object> data) {
    // Any current poster is removed first so that loading never stacks two. The saved name is then
    // looked up among all loaded furniture items.
    if (!IsEmpty()) {
      TakePoster();
    }

    string name = (string)data.Dequeue();
    if (name != "null") {
      AddPoster(Resources.FindObjectsOfTypeAll<InventoryItemFurniture>().FirstOrDefault(i => i.name.Equals(name)));
    }
  }

  string SaveLoadHandler.HandlerID() {
    return SaveLoadManager.GetUID(gameObject);
  }

  #endregion

  public Sprite Icon { get { return m_Poster.icon; } }

  void Awake() {
    SaveLoadManager.Handle(this);
  }

  void Start() {

  }

  void Update() {
    if (SaveLoadManager.IsLoadInProgress) {
      return;
    }
  }

  public bool IsEmpty() {
    return m_Poster == null;
  }

  public void AddPoster(InventoryItemFurniture _poster) {
    GameObject posterObject = UnityEngine.Object.Instantiate(_poster.Prefab);
    posterObject.transform.SetParent(Content.transform);
    posterObject.transform.localPosition = Vector3.zero;
    m_Poster = _poster;
  }

  public InventoryItemFurniture TakePoster() {
    Destroy(Content.transform.GetChild(0).gameObject);

    InventoryItemFurniture poster = m_Poster;
    m_Poster = null;

    return poster;
  }
}
