/*
 * Turns a tile path into points that are written into the second, caller-supplied list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public delegate void PathPostProcessDelegate(List<int> path, List<Vector3> processed);
}
