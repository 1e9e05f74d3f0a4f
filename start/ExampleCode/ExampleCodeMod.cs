using ProjectAutomata;
using UnityEngine;

namespace ExampleCode
{
	/// <summary>The example mod's code: the code loader adds it to the mod loader's object once the DLL is loaded.</summary>
	public class ExampleCodeMod : Mod
	{
		public override void OnModWasLoaded()
		{
			ProductDefinition product = GameData.instance.GetAsset<ProductDefinition>("cardboard");
			Debug.Log("Example Code: code loaded, after Example, whose product " + (product != null ? product.productName : "(missing)") + " is there");
		}
	}
}
