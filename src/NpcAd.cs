/// <summary>
/// Holds an NPCData array fixed at construction and a settable rented flag.
/// </summary>
public class NpcAd {
    public NpcAd(NPCData[] _data) {
        Data = _data;
    }

    public NPCData[] Data { get; private set; }
    public bool rented { get; set; }
    public void Update() {}
}
