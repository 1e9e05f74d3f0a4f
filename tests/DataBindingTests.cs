using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class DataBindingTests
	{
		public class CounterViewModel : MonoBehaviour
		{
			public int value;
		}

		[Fact]
		public void TextLeafFollowsTheBoundValue()
		{
			var root = new GameObject("root");
			var viewModel = root.AddComponent<CounterViewModel>();
			root.AddComponent<DataBindingStaticRoot>().boundObject = viewModel;
			var label = new GameObject("label");
			label.transform.SetParent(root.transform);
			var text = label.AddComponent<TextMeshProUGUI>();
			var leaf = label.AddComponent<DataBindingTMProTextLeaf>();
			leaf.text = text;
			leaf.updateInterval = 0f;
			leaf.targetField = SerializableFieldPropertyInfo.Get(typeof(CounterViewModel).GetField("value"));

			viewModel.value = 5;
			EngineLoop.RunFrames(10);
			Assert.Equal("5", text.text);
			viewModel.value = 7;
			EngineLoop.RunFrame();
			Assert.Equal("7", text.text);
			Object.Destroy(root);
			EngineLoop.RunFrame();
		}
	}
}
