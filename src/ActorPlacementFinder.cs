/*
 * Gives each actor its own copy of a PlacementFinder asset and forwards every IPlacementFinder
 * call and the state property to that copy. The copy only exists after OnActorAwake, so calls made
 * before it run on a null reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public class ActorPlacementFinder : ActorComponent, IPlacementFinder
{
	public PlacementFinder placementFinder;

	private PlacementFinder _placementFinderInstance;

	public PlacementFinderState state => _placementFinderInstance.state;

	public void FindPlacement(Building prefab, PlacementContext context, List<IPlacementFinderDecorator> decorators = null)
	{
		_placementFinderInstance.FindPlacement(prefab, context, decorators);
	}

	public bool HasResult()
	{
		return _placementFinderInstance.HasResult();
	}

	public bool TryGetResult(Building prefab, PlacementContext context, out Placement placement)
	{
		return _placementFinderInstance.TryGetResult(prefab, context, out placement);
	}

	public void Dispose(Placement placement)
	{
		_placementFinderInstance.Dispose(placement);
	}

	public void Stop()
	{
		_placementFinderInstance.Stop();
	}

	public override void OnActorAwake(IActor actor)
	{
		base.OnActorAwake(actor);
		// Instantiate makes a separate copy, so each actor's search state stays apart from any
		// other actor built from the same asset.
		_placementFinderInstance = UnityEngine.Object.Instantiate(placementFinder);
		_placementFinderInstance.Initialize(actor, actor.pathfinder);
	}
}
