/*
 * Panel for composing a characteristic report on one Npc. UpdateState fills in the Npc's details
 * and binds the dossier interests, and each interest view calls SelectInterest to toggle an entry
 * in the selection. The selection count enables the send button and sets the shown award.
 * SendCharacteristic builds a Characteristic from the Npc, the department text and the selected
 * interests, and gives it to ReportChecker. It then opens the book on report results. Hiding is
 * animated by the toggle controller, whose OnHidden event deactivates the panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed class CharacteristicView : MonoBehaviour {
    public Npc Npc { get; private set; }

    public Image m_Photo;
    public Text m_NameText;
    public Text m_Job;
    public Text m_Address;
    public Text m_Department;
    public Text m_AwardText;

    public ListView m_Interests;

    public Button m_SendButton;

    public ToggleAnimationController m_AnimationController;

    private NpcDossier m_NpcDossier;
    private readonly ObservableList<DossierInterest> m_SelectedInterests = new ObservableList<DossierInterest>();

    public void Awake() {
        m_AnimationController.OnHidden += OnHidden;
    }

    public void UpdateState(Npc npc) {
        if (npc == null) {
            // A null npc leaves the previous npc and selection untouched.
            return;
        }

        Npc = npc;

        m_NameText.text = npc.GetName() + ", " + npc.Data.Age;
        m_Job.text = npc.Job.SreId;
        m_Address.text = string.Format(LC.T(109), npc.apartment.number);

        m_NpcDossier = BehaviourSingleton<Dossier>.instance.GetDossier(npc);

        m_Interests.SetDataSource<DossierInterestView, DossierInterest>(m_NpcDossier.interests,
            (view, i) => view.Init(i, this));
        // Cleared after rebinding so one npc's picks never carry over. The send button then starts
        // disabled and the award is computed for zero.
        m_SelectedInterests.Clear();

        UpdateButtonsState();

        gameObject.SetActive(true);
        m_AnimationController.Show(true);
    }

    public void Close() {
        m_AnimationController.Show(false);
    }

    public void ForceClose() {
        // Deactivates at once, skipping the hide animation.
        OnHidden();
    }

    public void SendCharacteristic() {
        // Deactivated before Close, so the hide animation call in Close has no visible effect.
        gameObject.SetActive(false);

        Characteristic c = new Characteristic(Npc, m_Department.text, m_SelectedInterests.ToArray());

        BehaviourSingleton<ReportChecker>.instance.AddCharacteristics(c);
        Close();
        if (WorktableTutorial.instance.IsCharacteristicStarted()) {
            WorktableTutorial.instance.DisableCharacteristicStep(WorktableTutorial.Steps.SendCharacteristic);
            WorktableTutorial.instance.EndCharacteristicsTutorial();
        }

        BehaviourSingleton<Book>.instance.OpenReportResultsPage();
        BehaviourSingleton<Book>.instance.Show(true);
    }

    private void UpdateButtonsState() {
        m_SendButton.interactable = m_SelectedInterests.Count > 0;
        // The award depends only on how many interests are selected, not on which ones.
        m_AwardText.text = Characteristic.CalculateAward(m_SelectedInterests.Count).ToString();
    }

    public void SelectInterest(DossierInterest item, bool selected) {
        if (selected) {
            m_SelectedInterests.Add(item);
        } else {
            m_SelectedInterests.Remove(item);
        }

        UpdateButtonsState();
    }

    private void OnHidden() {
        gameObject.SetActive(false);
    }
}
