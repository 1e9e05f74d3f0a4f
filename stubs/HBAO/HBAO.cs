// Stand-in for the HBAO ambient occlusion effect: keeps its settings; draws nothing.
using System;
using UnityEngine;

public class HBAO_Core : MonoBehaviour
{
	[Serializable]
	public class AOSettings
	{
		public float radius = 0.8f;
	}

	public AOSettings aoSettings = new AOSettings();
}

public class HBAO : HBAO_Core
{
}
