/*
 * Describes something that can be demolished: its transform, refund amount, visualization,
 * highlight renderer, sound and whether a popup is needed. OnDemolish receives the demolishing
 * actor, and DestroyDemolishable is a separate call, so notification and destruction are two
 * distinct steps.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IDemolishable
	{
		Transform transform { get; }

		double refundAmount { get; }

		GameObject visualization { get; }

		bool requiresPopup { get; }

		string demolishSound { get; }

		void OnDemolish(IActor demolisher);

		void DestroyDemolishable();

		IDemolishableRenderer demolishableRenderer { get; }
	}
}
