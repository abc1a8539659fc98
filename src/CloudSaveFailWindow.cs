/*
 * Shows or hides a failure notice and keeps its window-stack entry in step with its visibility.
 */
using UnityEngine;

public class CloudSaveFailWindow : MonoBehaviour
{
    public void Show()
    {
        this.gameObject.SetActive(true);
        this.GetComponent<CloseableWindow>().AddToStack();
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
        this.GetComponent<CloseableWindow>().RemoveFromStack();
    }
}
