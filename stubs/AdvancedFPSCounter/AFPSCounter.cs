// Stand-in for Advanced FPS Counter (CodeStage.AdvancedFPSCounter): keeps its operation mode; shows nothing.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
	public enum OperationMode
	{
		Disabled,
		Background,
		Normal
	}

	public class AFPSCounter : MonoBehaviour
	{
		public OperationMode OperationMode { get; set; } = OperationMode.Normal;
	}
}
