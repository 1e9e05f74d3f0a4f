// Stand-in for the Runtime Inspector & Hierarchy package (RuntimeInspectorNamespace): the skin keeps its values, the hierarchy keeps its pseudo-scenes, the inspector keeps the inspected object; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeInspectorNamespace
{
	public class UISkin : ScriptableObject
	{
		public Font Font;
		public int FontSize = 12;
		public Color BackgroundColor = Color.white;
		public Color TextColor = Color.black;
		public Color ScrollbarColor = Color.white;
		public Color InputFieldTextColor = Color.black;
		public Color ButtonBackgroundColor = Color.white;
		public Color ButtonTextColor = Color.black;
		public Color SelectedItemBackgroundColor = Color.white;
		public Color SelectedItemTextColor = Color.black;
	}

	public class RuntimeHierarchy : MonoBehaviour
	{
		public readonly Dictionary<string, List<Transform>> pseudoScenes = new Dictionary<string, List<Transform>>();

		public void AddToPseudoScene(string scene, Transform transform)
		{
			if (!pseudoScenes.TryGetValue(scene, out List<Transform> transforms))
				pseudoScenes[scene] = transforms = new List<Transform>();
			if (!transforms.Contains(transform))
				transforms.Add(transform);
		}

		public void DeleteAllPseudoScenes() => pseudoScenes.Clear();
	}

	public class RuntimeInspector : MonoBehaviour
	{
		public object InspectedObject { get; private set; }

		public void Inspect(object obj) => InspectedObject = obj;
	}
}
