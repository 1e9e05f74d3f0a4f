/*
 * Keeps UI Text crisp at large resolutions. It multiplies each child Text's font size and rect
 * size by a screen-based factor and shrinks its local scale by the same factor, so the text keeps
 * its on-screen size but is rasterized at more pixels. Update watches Screen.width. When the width
 * changes, it restores every text from `sharpeningBackup`, clears the backups and sharpens again
 * with the new factor. Restoring always comes before clearing and re-sharpening, so texts never
 * carry two factors at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FontSharpener : MonoBehaviour
{
    /// <summary>
    /// Public but overwritten on every width change, so a value set in the inspector is replaced at
    /// runtime.
    /// </summary>
    public float scale = 1f;

    /// <summary>
    /// Holds each sharpened text's original font size, scale and size, so that UnsharpenFont can
    /// undo the sharpening exactly.
    /// </summary>
    private Dictionary<Text, SharpeningBackup> sharpeningBackup;
    /// <summary>
    /// Starts at 0, so the first Update, called from Start, always sharpens.
    /// </summary>
    private int _lastResWidth;

    [ContextMenu("Unsharpen")]
    public void EditorUnsharpen()
    {
        // Editor helper that bakes a non-unit scale back into size and font size. Example:
        // localScale 0.5 gives scaleDown 2, so sizeDelta and fontSize are halved and scale becomes
        // 1. The includeInactive argument means inactive texts are handled too.
        foreach (var text in GetComponentsInChildren<Text>(true))
        {
            if (Mathf.Approximately(text.rectTransform.localScale.x, 1f)
                && Mathf.Approximately(text.rectTransform.localScale.y, 1f)
                && Mathf.Approximately(text.rectTransform.localScale.z, 1f))
            {
                // this one's fine!
                continue;
            }
            float scaleDown = 1 / Mathf.Max(text.rectTransform.localScale.x, text.rectTransform.localScale.y, text.rectTransform.localScale.z);
            text.rectTransform.sizeDelta = text.rectTransform.sizeDelta / scaleDown;
            text.fontSize = Mathf.FloorToInt(text.fontSize / scaleDown);
            text.rectTransform.localScale = Vector3.one;
        }
    }
    
    public void Start()
    {
        // Created here and not at declaration, so Start must run before Update or UnsharpenFont
        // use the dictionary.
        sharpeningBackup = new Dictionary<Text, SharpeningBackup>();
        Update();
    }
    public void Update()
    {
        if (_lastResWidth != Screen.width)
        {
            // GetComponentsInChildren without includeInactive skips inactive texts, so a text
            // activated later is only sharpened at the next width change.
            foreach(var text in GetComponentsInChildren<Text>())
            {
                UnsharpenFont(text);
            }
            sharpeningBackup.Clear();
            // 1280 pixels wide or less gives 1, meaning no sharpening. A width of 2560 gives 2.
            scale = Mathf.Max(1, Screen.width / 1280f);
            foreach (var text in GetComponentsInChildren<Text>())
            {
                SharpenFont(text);
            }
        }
        _lastResWidth = Screen.width;
    }

    private bool Approx(float a, float b)
    {
        return Mathf.Abs(a - b) < 0.01f;
    }

    public void SharpenFont(Text text)
    {
        if (text == null)
        {
            return;
        }

        var source = text.GetComponent<RectTransform>();

        if (source == null)
        {
            Debug.LogError("Really weird text component!", text);
            return;
        }

        // Only texts at unit scale are sharpened. Texts with a different scale are skipped and get
        // no backup, so UnsharpenFont leaves them alone.
        if (Approx(source.localScale.x, 1) &&
            Approx(source.localScale.y, 1) &&
            Approx(source.localScale.z, 1))
        { } else
            return;

        // Dictionary.Add throws on a text that is already present. Update clears the dictionary
        // before each sharpening pass to avoid this.
        sharpeningBackup.Add(text, new SharpeningBackup
        {
            fontSize = text.fontSize,
            localScale = source.localScale,
            sizeDelta = source.sizeDelta
        });

        // Example with scale 2: sizeDelta 100x20 becomes 200x40, localScale becomes 0.5 and
        // fontSize 14 becomes 28. The on-screen size stays the same while the glyphs get twice the
        // pixels.
        source.sizeDelta = source.sizeDelta * scale;
        source.localScale = source.localScale / scale;

        text.fontSize = (int)(text.fontSize * scale);
    }

    public void UnsharpenFont(Text text)
    {
        // Texts with no backup were never sharpened and are left unchanged.
        if (sharpeningBackup.ContainsKey(text))
        {
            var source = text.GetComponent<RectTransform>();
            var backup = sharpeningBackup[text];
            text.fontSize = backup.fontSize;
            source.localScale = backup.localScale;
            source.sizeDelta = backup.sizeDelta;
        }
    }

    private class SharpeningBackup
    {
        public int fontSize;
        public Vector3 localScale;
        public Vector2 sizeDelta;
    }
}
