/*
 * A disconnected harvester whose production speed is its _efficiency value.
 */
namespace ProjectAutomata
{
	public class Field : DisconnectedHarvester
	{
		protected override float GetProductionSpeed()
		{
			return this._efficiency;
		}
	}
}
