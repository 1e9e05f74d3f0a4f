using System.Linq;
using System.Reflection;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The end of the game's part of the game scene: the goal that ends a career game (bread sold by the player in a year), the score
	/// formula (data/base/content/scenario-score.json), and the end game panel with the game's EndGameUI: goal, total assets and score.
	/// </summary>
	public static class Scenario
	{
		static T Data<T>(string name) where T : UnityEngine.Object => GameData.instance.GetAsset<T>(name);

		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			GameData.instance.RegisterObject(Asset<ProductSoldEndGameCondition>("sellbread", c =>
			{
				c.product = Data<ProductDefinition>("bread");
				c.amount = 10;
				c.checkPeriod = GamePeriod.year;
				c.description = "Sell %a %p in a year";
			}));
		}

		public static void Setup(GameObject managers, GameObject ui)
		{
			EndGameManager endGame = managers.GetComponentInChildren<EndGameManager>(true);
			endGame.scoreFormula = Data<Formula>("score");

			GameObject panel = Child(endGame.endGamePanelName, ui, false);
			panel.AddComponent<RectTransform>();
			EndGameUI view = panel.AddComponent<EndGameUI>();
			panel.AddComponent<DataBindingStaticRoot>().boundObject = view;
			foreach (string member in new[] { nameof(EndGameUI.description), nameof(EndGameUI.totalAssets), nameof(EndGameUI.scoreString) })
			{
				TextMeshProUGUI label = Label(member, panel);
				DataBindingTMProTextLeaf leaf = label.gameObject.AddComponent<DataBindingTMProTextLeaf>();
				leaf.text = label;
				leaf.targetField = SerializableFieldPropertyInfo.Get(typeof(EndGameUI).GetProperty(member));
			}
			UIButton("KeepPlaying", panel, view.KeepPlaying);
			FullscreenPanelManager panels = ui.GetComponentInChildren<FullscreenPanelManager>(true);
			FieldInfo entries = typeof(FullscreenPanelManager).GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic);
			entries.SetValue(panels, ((FullscreenPanelManager.FullscreenPanelConfigEntry[])entries.GetValue(panels)).Append(
				new FullscreenPanelManager.FullscreenPanelConfigEntry { id = endGame.endGamePanelName, panel = panel.GetComponent<RectTransform>(), pauseGame = true }).ToArray());
		}
	}
}
