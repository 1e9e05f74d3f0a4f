using System;
using Path = System.IO.Path;
using System.Linq;
using System.Reflection;
using CrashReceiver;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// The main menu's tools: the mod manager view, the version check and the bug report form (the menu stays on in the game,
	/// where Escape opens it), and the receiver on this machine that stands in for the crash-report service.
	/// </summary>
	public static class Tools
	{
		/// <summary>Started with the first main menu; the bug reporter uploads to it.</summary>
		public static Receiver receiver;

		/// <summary>Starts the receiver if it is not running and points the bug reporter's upload address at it.</summary>
		public static void RunReceiver()
		{
			if (receiver == null) receiver = new Receiver(Path.Combine(Application.rootPath, "crash-receiver"));
			receiver.Start();
			BugReporter.POST_URL = receiver.url + "crashes/upload";
		}

		public static void MainMenuSetup(MainMenu menu)
		{
			RunReceiver();
			ModManager(menu);
			VersionCheck(menu);
			BugReport(menu);
		}

		/// <summary>The mod manager view: a row a mod (its name, version, the mods it needs and whether it is on; a click turns it off or on) and Back.</summary>
		static void ModManager(MainMenu menu)
		{
			GameObject view = menu.mainNavigation.menu[(int)MainMenu.ViewId.MOD_MANAGER].content[0];
			ModManagerViewModel model = view.AddComponent<ModManagerViewModel>();
			model._mainNavigation = menu.mainNavigation;
			view.AddComponent<DataBindingStaticRoot>().boundObject = model;
			menu.dialogs.modsChanged = new MainMenuDialogConfig.DialogConfig { title = "Mods changed", body = "The mods change when the game starts again. Restart now?", option1 = "Restart", option2 = "Later" };

			GameObject dependency = EngineLoop.NewPrefab("Dependency");
			dependency.AddComponent<DataBindingListElement>();
			Text(dependency, "Name", typeof(DependencyViewModel), "name", "needs ");

			GameObject row = EngineLoop.NewPrefab("Mod");
			DataBindingListElement element = row.AddComponent<DataBindingListElement>();
			Leaf<EntryName>(row, typeof(ModViewModel), "name");
			Text(row, "Name", typeof(ModViewModel), "name");
			Text(row, "Version", typeof(ModViewModel), "version");
			List(row, "Dependencies", typeof(ModViewModel), "dependencies", dependency);
			foreach (bool on in new[] { true, false })
			{
				DataBindingToggleLeaf state = Leaf<DataBindingToggleLeaf>(row, typeof(ModViewModel), "isEnabled");
				state.enableDisableTarget = Part(on ? "On" : "Off", row);
				state.enableDisableTarget.AddComponent<TextMeshProUGUI>().text = on ? "On" : "Off";
				state.switchEnableDisable = !on;
			}
			DataBindingInvoker invoker = row.AddComponent<DataBindingInvoker>();
			invoker.dataBinding = element;
			invoker.method = SerializableMethodInfo.Get(typeof(ModViewModel).GetMethod(nameof(ModViewModel.ToggleEnabledState)));
			row.AddComponent<ClickInvoke>().invoker = invoker;

			List(view, "ModList", typeof(ModManagerViewModel), "mods", row);
			Button(view, "Back", model.GoBack);
		}

		/// <summary>
		/// The version check reads the latest version from data/version.json (a build newer than the start's "0000"); the menu shows
		/// the game's version, and a line when a newer one is out.
		/// </summary>
		static void VersionCheck(MainMenu menu)
		{
			VersionRetriever retriever = Part("VersionCheck", menu.gameObject).AddComponent<VersionRetriever>();
			typeof(VersionRetriever).GetField("_url", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(retriever, new Uri(Path.Combine(Application.persistentDataPath, "version.json")).AbsoluteUri);

			GameObject info = Part("VersionInfo", menu.mainMenuWrappedObject);
			info.AddComponent<DataBindingStaticRoot>().boundObject = menu;
			Text(info, "Version", typeof(MainMenu), "version");
			GameObject newer = Part("NotUpToDate", info);
			newer.AddComponent<TextMeshProUGUI>().text = "A newer version is out";
			newer.AddComponent<GameNotUpToDateText>();
		}

		/// <summary>The bug report form, opened from the menu: title, name, e-mail and description, the screenshot toggle, Send and Close.</summary>
		static void BugReport(MainMenu menu)
		{
			GameObject form = Part("BugReport", menu.mainMenuWrappedObject, false);
			BugReporterUI ui = form.AddComponent<BugReporterUI>();
			ui.bugreporter = menu.gameObject.AddComponent<BugReporter>();
			ui.canvasGroup = form.AddComponent<CanvasGroup>();
			ui.titleField = Field(form, "Title");
			ui.nameField = Field(form, "Username");
			ui.emailField = Field(form, "Email");
			ui.descriptionField = Field(form, "Description");
			Toggle screenshot = Part("Screenshot", form).AddComponent<Toggle>();
			Part("Label", screenshot.gameObject).AddComponent<TextMeshProUGUI>().text = "Send a screenshot";
			screenshot.onValueChanged.AddListener(ui.SetSendScreenshot);
			Button(form, "Send", ui.Send);
			Button(form, "Close", () => form.SetActive(false));
			ui.responseOkRect = Part("Sent", form, false).AddComponent<RectTransform>();
			ui.responseOkRect.gameObject.AddComponent<TextMeshProUGUI>().text = "Thank you, the report was sent";
			ui.responseErrorRect = Part("Error", form, false).AddComponent<RectTransform>();
			ui.responseErrorText = ui.responseErrorRect.gameObject.AddComponent<TextMeshProUGUI>();
			Button(menu.mainMenuWrappedObject, "ReportBug", () => form.SetActive(true));
		}

		/// <summary>The script's `type NAME TEXT`: types the text into the active input field of that name.</summary>
		public static void Type(string line)
		{
			int space = line.IndexOf(' ');
			string name = space < 0 ? line : line.Substring(0, space);
			TMP_InputField field = UnityEngine.Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault(f => f.name == name);
			if (field == null)
			{
				Debug.LogWarning("type: no active input field named " + name);
				return;
			}
			field.text += space < 0 ? "" : line.Substring(space + 1);
			Debug.Log("type " + name + ": " + field.text);
		}

		internal static GameObject Part(string name, GameObject parent, bool active = true)
		{
			GameObject go = EngineLoop.NewPrefab(name, parent.transform);
			go.SetActive(active);
			return go;
		}

		internal static void Button(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
		{
			GameObject go = Part(name, parent);
			Part("Label", go).AddComponent<TextMeshProUGUI>().text = name;
			go.AddComponent<Button>().onClick.AddListener(onClick);
		}

		static TMP_InputField Field(GameObject parent, string name)
		{
			GameObject go = Part(name, parent);
			Part("Caption", go).AddComponent<TextMeshProUGUI>().text = name;
			TMP_InputField field = go.AddComponent<TMP_InputField>();
			field.textComponent = Part("Text", go).AddComponent<TextMeshProUGUI>();
			return field;
		}

		internal static T Leaf<T>(GameObject go, Type type, string member) where T : DataBindingLeaf
		{
			T leaf = go.AddComponent<T>();
			leaf.targetField = SerializableFieldPropertyInfo.Get(type.GetProperty(member));
			return leaf;
		}

		internal static void Text(GameObject parent, string name, Type type, string member, string prefix = "")
		{
			GameObject go = Part(name, parent);
			DataBindingTMProTextLeaf leaf = Leaf<DataBindingTMProTextLeaf>(go, type, member);
			leaf.text = go.AddComponent<TextMeshProUGUI>();
			leaf.preConcatText = prefix;
		}

		internal static void List(GameObject parent, string name, Type type, string member, GameObject element)
		{
			Leaf<DataBindingListLeaf>(Part(name, parent), type, member).elementPrefab = element.GetComponent<DataBindingListElement>();
		}
	}

	/// <summary>Names a list entry after its bound value (a mod's name), so that the script can click that entry.</summary>
	public class EntryName : DataBindingLeaf
	{
		protected override void UpdateLeaf()
		{
			if (cachedObject != null) name = cachedObject.ToString();
		}
	}

	/// <summary>A click on this object calls its invoker: the call that a button in the engine's scene makes to an invoker beside it.</summary>
	public class ClickInvoke : MonoBehaviour, IPointerClickHandler
	{
		public DataBindingInvoker invoker;

		public void OnPointerClick(PointerEventData eventData) => invoker.Invoke();
	}
}
