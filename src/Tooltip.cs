/*
 * Shows one tooltip content object at a time. OpenAndSetContent records an owner and parents the
 * content under contentParent, or under the tooltip's own transform when contentParent is unset.
 * FadeIn starts an alpha ramp, and Update advances it. Update also closes the tooltip once the
 * owner has been destroyed while content is still shown.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// The hover tooltip that OpenTooltipBase fills: it shows one content object under
    /// contentParent, fades in, and closes when its owner is gone.
    /// </summary>
    public class Tooltip : MonoBehaviour
    {
        private static Tooltip _instance;

        public static Tooltip instance
        {
            get
            {
                // The instance is looked up in the scene whenever the cached one is unset or
                // destroyed.
                if (!_instance)
                    _instance = FindObjectOfType<Tooltip>();
                return _instance;
            }
        }

        public Transform contentParent;
        public CanvasGroup canvasGroup;

        /// <summary>
        /// Watched by Update; once this object is destroyed, the tooltip disables itself.
        /// </summary>
        private GameObject _owner;
        private GameObject _content;
        private float _fadeDuration;
        private float _fadeElapsed;

        /// <summary>
        /// Content prefabs are read from Resources/Tooltips.
        /// </summary>
        public static GameObject LoadContentPrefab(string name)
        {
            return Resources.Load<GameObject>("Tooltips/" + name);
        }

        public void OpenAndSetContent(GameObject owner, GameObject content)
        {
            _owner = owner;
            SetContent(content);
        }

        /// <summary>
        /// Replaces the shown content, destroying the previous one.
        /// </summary>
        public void SetContent(GameObject content)
        {
            // Only one content object lives under the tooltip, so the old one is destroyed before
            // the new one is stored.
            if (_content)
                Destroy(_content);
            _content = content;
            if (content)
                content.transform.SetParent(contentParent ? contentParent : transform, false);
        }

        public void FadeIn(float duration)
        {
            _fadeDuration = duration;
            _fadeElapsed = 0f;
            // A duration of zero or less shows the content at once; Update's elapsed < duration
            // check then never divides by zero.
            if (canvasGroup)
                canvasGroup.alpha = duration > 0f ? 0f : 1f;
        }

        public void Disable()
        {
            _owner = null;
            SetContent(null);
            if (canvasGroup)
                canvasGroup.alpha = 0f;
        }

        private void Update()
        {
            if (_content && !_owner)
            {
                Disable();
                return;
            }

            if (canvasGroup && _content && _fadeElapsed < _fadeDuration)
            {
                // Unscaled time keeps the fade running while the game's time scale is zero; with a
                // duration of 0.2, after 0.1 seconds the alpha is 0.5.
                _fadeElapsed += Time.unscaledDeltaTime;
                canvasGroup.alpha = Mathf.Clamp01(_fadeElapsed / _fadeDuration);
            }
        }
    }
}
