/*
 * One mesh draw: a material, mesh info and a TRS transform matrix.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public struct MeshInstance
	{
		public Material material;

		public MeshInfo meshInfo;

		public Matrix4x4 TRS;
	}
}
