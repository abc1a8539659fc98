/*
 * Animates one two-sided mailbox page: Update eases the content's Y rotation toward 0 (face) or
 * 180 (back) and shows only the side facing the viewer. Flip and the text setters report to
 * MailboxController, which marks sides read or unread.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailboxPage : MonoBehaviour
{
    public GameObject Face;
    public GameObject Back;

    public GameObject Content;
    public float FlipSpeed = 0.2f;

    public LocalizedText FaceTitle;
    public LocalizedText FaceText;

    public LocalizedText BackTitle;
    public LocalizedText BackText;

    private float m_NewspaperAngle = 0;

    public bool Flipped { get; private set; }

	void Start () 
    {
	}

	void Update () 
    {
        Vector3 newspaperEuler = Content.transform.eulerAngles;
        float zero = 0;
        // Velocity is reset to zero every frame and unscaled time is used, so the turn moves
        // regardless of Time.timeScale.
        newspaperEuler.y = Mathf.SmoothDamp(newspaperEuler.y, m_NewspaperAngle, ref zero, FlipSpeed, float.PositiveInfinity, Time.unscaledDeltaTime);
        Content.transform.eulerAngles = newspaperEuler;

        // At exactly 90 degrees both sides are hidden for that frame.
        Face.SetActive(newspaperEuler.y < 90);
        Back.SetActive(newspaperEuler.y > 90);
	}


    public void Flip()
    {
        if(Flipped)
        {
            m_NewspaperAngle = 0;
        }
        else
        {
            m_NewspaperAngle = 180;
        }
        Flipped = !Flipped;
		// After toggling, !Flipped is true when the page now faces front, so the reported side is
		// the one becoming visible.
		BehaviourSingleton<MailboxController>.instance.OnPageViewed(gameObject.name, !Flipped);
    }

    public void ForceFlipToFaceSide()
    {
        // Snaps at once instead of easing, so the window's OnDisable leaves no half-turned page.
        m_NewspaperAngle = 0;
        var p_rot = Content.transform.eulerAngles;
        p_rot.y = m_NewspaperAngle;
        Content.transform.eulerAngles = p_rot;
        Flipped = false;
        Face.SetActive(true);
        Back.SetActive(false);
    }

    public void SetTitleFace(string value)
    {
        if(FaceTitle != null)
            FaceTitle.text = value;

		BehaviourSingleton<MailboxController>.instance.OnMailboxUpdated(gameObject.name, true);
    }

    public void SetTitleBack(string value)
    {
        if (BackTitle != null)
            BackTitle.text = value;

		BehaviourSingleton<MailboxController>.instance.OnMailboxUpdated(gameObject.name, false);
    }

    public void SetTextFace(string value)
    {
        if (FaceText != null)
            FaceText.text = value;

		BehaviourSingleton<MailboxController>.instance.OnMailboxUpdated(gameObject.name, true);
    }

    public void SetTextBack(string value)
    {
        if (BackText != null)
            BackText.text = value;

		BehaviourSingleton<MailboxController>.instance.OnMailboxUpdated(gameObject.name, false);
    }
}
