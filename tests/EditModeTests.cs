using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class EditModeTests
	{
		public class CountingBuildMode : BuildMode
		{
			public int inputs;
			protected override void UpdateInput() => inputs++;
			protected override void UpdatePreview(bool valid) { }
			protected override string billDescription => "";
			protected override bool Validate(out string str) { str = null; return false; }
			protected override double GetBuildCost() => 0;
			protected override void Finish() { }
		}

		[Fact]
		public void BuildModeTakesInputEachFrameUntilStopped()
		{
			var mode = new GameObject("mode").AddComponent<CountingBuildMode>();
			EngineLoop.RunFrame();
			Assert.Equal(0, mode.inputs);
			Assert.False(EditMode.IsAnyEditModeCurrentlyActive());

			mode.StartMode();
			for (int i = 0; i < 3; i++) EngineLoop.RunFrame();
			Assert.Equal(3, mode.inputs);
			Assert.True(EditMode.IsAnyEditModeCurrentlyActive());

			mode.StopMode();
			EngineLoop.RunFrame();
			Assert.Equal(3, mode.inputs);
			Object.Destroy(mode.gameObject);
			EngineLoop.RunFrame();
		}
	}
}
