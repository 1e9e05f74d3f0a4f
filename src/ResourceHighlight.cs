/*
 * An editor aid that finds resource nodes within Range of the object's tile and draws green cubes
 * on up to MaxNodeCount of the nearest ones. Update repeats the search only when the object moves
 * to a different tile, then sorts the results by distance. OnDrawGizmos walks the sorted list,
 * skips null entries, and records the nodes it drew in _selected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  public class ResourceHighlight : MonoBehaviour
  {
    public float Range;
    public int MaxNodeCount;

    private readonly List<ResourceNode> _inRange = new List<ResourceNode>();
    private readonly List<ResourceNode> _selected = new List<ResourceNode>();
    private int _lastIndex = -1;

    private void Update()
    {
      var newTargetIndex = Tile.GetIndex(transform.position);
      if (_lastIndex == newTargetIndex)
        return;

      _inRange.Clear();
      _lastIndex = newTargetIndex;
      ResourceNode.All.SearchObjects(newTargetIndex, Range, _inRange);

      _inRange.Sort(CompareNode);
    }

    private int CompareNode(ResourceNode resourceNode, ResourceNode node)
    {
      // Null nodes sort before all others; non-null nodes sort by straight-line distance from this
      // object, nearest first.
      if (resourceNode == null)
      {
        if (node == null)
          return 0;
        return -1;
      }

      if (node == null)
      {
        return 1;
      }

      var nodeADist = Vector3.Distance(resourceNode.transform.position, transform.position);
      var nodeBDist = Vector3.Distance(node.transform.position, transform.position);
      if (nodeADist > nodeBDist)
        return 1;
      if (nodeADist < nodeBDist)
        return -1;
      return 0;
    }

    private void OnDrawGizmos()
    {
      Gizmos.color = Color.green;
      _selected.Clear();
      for (var i = 0; i < _inRange.Count; i++)
      {
        if (_selected.Count >= MaxNodeCount)
          break;

        var resNode = _inRange[i];
        if (resNode == null)
          continue;

        Gizmos.DrawCube(resNode.transform.position, Vector3.one);
        _selected.Add(resNode);
      }
    }
  }
}
