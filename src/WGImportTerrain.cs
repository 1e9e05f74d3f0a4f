/*
 * Copies the terrain height, water and biome arrays from the world data into the live world, and
 * fails when no data is present.
 */
using System.Linq;

namespace ProjectAutomata
{
  public class WGImportTerrain : WGImportBehaviour
  {
    protected override WGResult DoGenerate()
    {
      if (!world)
      {
        return WGResult.Fail("Missing World Data");
      }
      World.instance.height.SetHeightData(world.height.ToArray());
      World.instance.water.SetWaterData(world.water.ToArray());
      World.instance.biomes.biomes = world.biomes.Cast<Biome>().ToArray();
      return WGResult.Success();
    }
  }
}
