// Stand-in for the Unity engine's UI graphics (UnityEngine.UI, UnityEngine): Text, Image, Canvas... keep their values, nothing is drawn.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        // A screen-space canvas covers the whole (stand-in) screen.
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
    }

    public sealed class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetAlpha() { return m_Alpha; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;
        private int m_Tween;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        // Unset, a graphic draws with the shared default UI material.
        public virtual Material material
        {
            get
            {
                if (m_Material != null) return m_Material;
                return s_DefaultMaterial != null ? s_DefaultMaterial : (s_DefaultMaterial = new Material(Shader.Find("UI/Default")));
            }
            set { m_Material = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        /// <summary>
        /// Does nothing here; Unity's Graphic registers itself with CanvasUpdateRegistry so its
        /// mesh is rebuilt.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        protected virtual void UpdateGeometry() { }

        // Tweens the renderer's alpha over the duration (scaled or unscaled time); at once when inactive or instant.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer r = canvasRenderer;
            int tween = ++m_Tween;
            if (duration <= 0f || !isActiveAndEnabled) { r.SetAlpha(alpha); return; }
            StartCoroutine(FadeAlpha(r, tween, r.GetAlpha(), alpha, duration, ignoreTimeScale));
        }

        private IEnumerator FadeAlpha(CanvasRenderer r, int tween, float from, float to, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration && tween == m_Tween)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                r.SetAlpha(Mathf.Lerp(from, to, Mathf.Clamp01(elapsed / duration)));
                yield return null;
            }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = string.Empty;

        // As in Unity, null is kept as the empty string.
        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
            }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        private Sprite m_OverrideSprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        // Sizes the rect to the shown sprite's pixel size.
        public void SetNativeSize()
        {
            Sprite s = overrideSprite;
            RectTransform rt = rectTransform;
            if (s == null || rt == null) return;
            rt.anchorMax = rt.anchorMin;
            // Unity divides the sprite's pixel size by the image's pixelsPerUnit, the sprite's
            // units against the canvas reference. Here the raw pixel size is used, so results
            // match only when that ratio is 1.
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Outline : UIBehaviour { }

    public class CanvasScaler : UIBehaviour { }
}
