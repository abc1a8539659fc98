/*
 * A desk panel that opens the dossier book and offers buttons for the report, blackmail and
 * characteristics windows. Each Show method first closes every window this panel opened, so at
 * most one is open at a time. Update disables the button of whichever window is currently open and
 * active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Worktable : MonoBehaviour {
	public CharacteristicsWindow m_CharacteristicsPrefab;
	public RaportWindow m_ReportPrefab;
	public BlackmailWindow m_BlackmailPrefab;
	public Button m_CharacteristicButton;
	public Button m_ReportButton;
	public Button m_BlackmailButton;
	public Book m_Book;
	public InventoryWindow m_Inventory;

	private GameObject m_CharacteristicWindow;
	private GameObject m_ReportWindow;
	private GameObject m_BlackmailWindow;
	private Npc m_Npc;

	public void Show(bool show) {
		// Clears the UI selection so no earlier control keeps focus while the panel changes.
		EventSystem.current.SetSelectedGameObject(null);
		gameObject.SetActive(show);
		m_Book.OpenDossierPage(true);
		m_Book.Show(show);
		// The inventory is hidden while the desk is shown and shown again when it closes.
		m_Inventory.gameObject.SetActive(!show);

		if (show){
			GetComponent<CloseableWindow>().AddToStack();
		} else{
			GetComponent<CloseableWindow>().RemoveFromStack();
		    CloseAllWindows();
		}
	}

	public void ShowReport() {
		CloseAllWindows();
		m_ReportWindow =  RaportWindow.Show(SceneGui.instance.transform, m_ReportPrefab.gameObject);
	}

	public void ShowBlackmail(){
		CloseAllWindows();
		m_BlackmailWindow = BlackmailWindow.Show(SceneGui.instance.transform, m_BlackmailPrefab.gameObject);
	}

	public void ShowCharacteristics() {
		CloseAllWindows();
		m_CharacteristicWindow = CharacteristicsWindow.Show(SceneGui.instance.transform, m_CharacteristicsPrefab.gameObject);
	}

	private void CloseAllWindows() {
		// Unity's object test is false for destroyed objects, so windows already destroyed
		// elsewhere are skipped.
		if (m_ReportWindow) {
			m_ReportWindow.GetComponent<RaportWindow>().Close(false);
			m_ReportWindow = null;
		}
		if (m_BlackmailWindow){
			m_BlackmailWindow.GetComponent<BlackmailWindow>().Close(false);
			m_BlackmailWindow = null;
		}
		if (m_CharacteristicWindow){
			m_CharacteristicWindow.GetComponent<CharacteristicsWindow>().Close();
			m_CharacteristicWindow = null;
		}
	}

	private void Update() {
		// A destroyed window compares equal to null and a hidden one is inactive, so either case
		// re-enables its button.
		m_CharacteristicButton.interactable = m_CharacteristicWindow == null || !m_CharacteristicWindow.activeSelf;
		m_ReportButton.interactable = m_ReportWindow == null || !m_ReportWindow.activeSelf;
		m_BlackmailButton.interactable = m_BlackmailWindow == null || !m_BlackmailWindow.activeSelf;
	}
}
