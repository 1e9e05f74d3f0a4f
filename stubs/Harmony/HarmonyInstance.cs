// Stand-in for Harmony 1's HarmonyInstance and HarmonyMethod: hands on to the served Lib.Harmony 2 (HarmonyLib), so patches are applied for real.
using System.Collections.Generic;
using System.Reflection;

namespace Harmony
{
	public class HarmonyMethod : HarmonyLib.HarmonyMethod
	{
		public HarmonyMethod(MethodInfo method) : base(method)
		{
		}
	}

	public class HarmonyInstance
	{
		private readonly HarmonyLib.Harmony _harmony;

		private HarmonyInstance(string id)
		{
			_harmony = new HarmonyLib.Harmony(id);
		}

		public static HarmonyInstance Create(string id) => new HarmonyInstance(id);

		public MethodInfo Patch(MethodBase original, HarmonyMethod prefix = null, HarmonyMethod postfix = null) => _harmony.Patch(original, prefix, postfix);

		public void PatchAll(Assembly assembly) => _harmony.PatchAll(assembly);

		public IEnumerable<MethodBase> GetPatchedMethods() => _harmony.GetPatchedMethods();
	}
}
