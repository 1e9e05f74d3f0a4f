/*
 * Object that can ask for mesh-based highlighting and fills a list of meshes paired with their
 * transform matrices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public interface ISpecialHighlightedObject
	{
		bool useMeshBasedHighlightRendering { get; }

		void GetMeshInfo(List<KeyValuePair<Mesh, Matrix4x4>> data);
	}
}
