/*
 * Creates and removes TextMeshPro label copies for graph grid lines, showing either the line's
 * index or its value at the line's start or end. As an asset, it keeps the created labels in its
 * own list until Clear destroys them, so every graph using the same labeler shares that list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
  [CreateAssetMenu(menuName = "Rise of Industry/Graph/GenericLabeler")]
  public class UIGraphLabeler : ScriptableObject
  {
    public enum LabelType
    {
      IndexLabel,
      ValueLabel
    }
    
    public enum LabelAnchor
    {
      Start,
      End
    }

    public LabelType labelType;

    public LabelAnchor labelAnchor;

    public TextMeshProUGUI _label;

    protected List<RectTransform> _labels = new List<RectTransform>();

    public virtual void CreateLabel(int index, float value, Vector2 lineStart, Vector2 lineEnd, RectTransform parent)
    {
      var label = Object.Instantiate(_label.gameObject).GetComponent<TextMeshProUGUI>();
      label.text = labelType == LabelType.IndexLabel ? FormatIndex(index) : FormatValue(value);
      label.rectTransform.SetParent(parent);
      label.rectTransform.localPosition = labelAnchor == LabelAnchor.Start ? lineStart : lineEnd;
      _labels.Add(label.rectTransform);

    }

    public virtual string FormatIndex(int index)
    {
      return index.ToString();
    }

    public virtual string FormatValue(float value)
    {
      // Rounds up, so 12.1 shows as 13 and -2.5 as -2.
      return Mathf.CeilToInt(value).ToString();
    }

    public void Clear()
    {
      foreach (var label in _labels)
      {
        if (label && label.gameObject)
        {
          Destroy(label.gameObject);
        }
      }
      
      _labels.Clear();
    }
  }
}
