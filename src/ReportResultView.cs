/*
 * Renders one ReportResult. Init stores the result and draws it. Update compares Pending each
 * frame and redraws when it flips, so a pending result first shows its short message and then the
 * full verdict. The stamp sprite is picked by result type, and the rest of the layout depends on
 * that type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReportResultView : MonoBehaviour
{
    public Text m_Title;
    public Text m_Date;
    public Text m_Subject;
    public Text m_Verdict;
    public Text m_Money;
    public Text m_Text;
    public Image m_VerdictImage;
    public Image m_Print;

    public GameObject m_ReportContent;
    public GameObject m_TextContent;

    public Sprite[] m_PrintSprites = new Sprite[3];
    public Sprite m_SuccessSprite;
    public Sprite m_ErrorSprite;

    ReportResult m_Result;
    /// <summary>
    /// A cached copy used to detect when Pending changes.
    /// </summary>
    bool m_Pending;
    
    public void Init(ReportResult result)
    {
        m_Result = result;
        UpdateState();
    }

    void Update()
    {
        // Init must run before the first Update, or m_Result is null.
        if (m_Result.Pending != m_Pending)
        {
            UpdateState();
        }
    }

    void UpdateState()
    {
        m_Pending = m_Result.Pending;

        // The type's integer value indexes the sprite array, which has three slots by default.
        m_Print.sprite = m_PrintSprites[(int)m_Result.Type];
        if (m_Pending)
        {
            // A pending result shows only its short message in the text panel.
            EnableText(true);
            m_Text.text = m_Result.shortMessage;
        }
        else
        {
            if(m_Result.Type == ReportResult.RaportType.Raport)
            {
                EnableText(false);
                m_Title.text = string.Format(LC.T(MyTexts.Key.report_result_index), m_Result.Number);
                m_Date.text = string.Format(LC.T(MyTexts.Key.report_result_date), m_Result.Date);
                m_Subject.text = string.Format(LC.T(MyTexts.Key.report_result_npc_name), m_Result.NpcName);
                m_Verdict.text = string.Format(LC.T(m_Result.Success ? MyTexts.Key.report_result_success : MyTexts.Key.report_result_fail), m_Result.Message);
                // The amount comes from the settings award or penalty, depending on success.
                m_Money.text = string.Format(LC.T(m_Result.Success ? MyTexts.Key.report_result_money : MyTexts.Key.report_result_penalty), m_Result.Success ? BalanceSingleton<GameSettings>.instance.ReportAward : BalanceSingleton<GameSettings>.instance.ReportPenalty);
            }
            else if(m_Result.Type == ReportResult.RaportType.Characteristic)
            {
                EnableText(false);
                m_Title.text = string.Format(LC.T(MyTexts.Key.characteristic_result_index), m_Result.Number);
                m_Date.text = string.Format(LC.T(MyTexts.Key.report_result_date), m_Result.Date);
                m_Subject.text = string.Format(LC.T(MyTexts.Key.report_result_npc_name), m_Result.NpcName);

                m_Verdict.text = string.Format(LC.T(m_Result.Success ? MyTexts.Key.characteristic_result_success : MyTexts.Key.characteristic_result_fail), m_Result.Message);
                // A successful characteristic earns an award computed from the number of
                // evidences.
                m_Money.text = string.Format(LC.T(m_Result.Success ? MyTexts.Key.report_result_money : MyTexts.Key.report_result_penalty), m_Result.Success ? Characteristic.CalculateAward(m_Result.evidences.Length) : BalanceSingleton<GameSettings>.instance.CharacteristicPenalty);
            }
            else if (m_Result.Type == ReportResult.RaportType.Blackmail)
            {
                // Blackmail uses the plain text panel, with the NPC's name as the argument.
                EnableText(true);
                m_Text.text = string.Format(LC.T(m_Result.Success ? MyTexts.Key.characteristic_blackmail_success : MyTexts.Key.report_result_blackmail), m_Result.NpcName);
            }

            // Set for every result that is no longer pending, whatever its type.
            m_VerdictImage.overrideSprite = m_Result.Success ? m_SuccessSprite : m_ErrorSprite;            
        }
    }

    void EnableText(bool enable)
    {        
        // The report and text panels are mutually exclusive.
        m_ReportContent.SetActive(!enable);
        m_TextContent.SetActive(enable);
    }
}
