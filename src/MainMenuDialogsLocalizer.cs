/*
 * Translates the title, body and two option strings of every DialogConfig-typed public instance
 * field on a MainMenuDialogConfig. Localize and Export walk the same reflected field list and
 * build keys through the same GetKeyPrefix, so text is exported under exactly the key later read
 * back. Fields of any other type are skipped in both.
 */
using System.Reflection;
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Class for localizing all the main menu dialog classes, <see cref="MainMenuDialogConfig"/>.
	/// 
	/// A dialog has 4 strings in it(title, body, option1, and option2) which this localizer will
	/// handle localizing.
	/// </summary>
	public class MainMenuDialogsLocalizer : Localizer
	{
		public override bool CanLocalize(object obj)
		{
			// This is an exact type comparison, so subclasses of MainMenuDialogConfig are not
			// accepted.
			return obj.GetType() == typeof(MainMenuDialogConfig);
		}

		public override void Localize(object target, string key)
		{
			// Reflects over the declared MainMenuDialogConfig type rather than the target's
			// runtime type, and only over public instance fields.
			var fields = typeof(MainMenuDialogConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach (var field in fields)
			{
				if (field.FieldType != typeof(MainMenuDialogConfig.DialogConfig))
				{
					continue;
				}

				var dialog = (MainMenuDialogConfig.DialogConfig)field.GetValue(target);
				// For a field named quitDialog the keys become
				// "mainmenudialogconfig.quitdialog.title", ".body", ".option1" and ".option2".
				string keyPrefix = GetKeyPrefix(field);
				dialog.title = I18n.Get(keyPrefix + ".title", dialog.title);
				dialog.body = I18n.Get(keyPrefix + ".body", dialog.body);
				dialog.option1 = I18n.Get(keyPrefix + ".option1", dialog.option1);
				dialog.option2 = I18n.Get(keyPrefix + ".option2", dialog.option2);
			}
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			// The table key is the lower-cased type name, "mainmenudialogconfig".
			table.Add(new LocalizationTableEntry(target.GetType().Name.ToLower(), (MainMenuDialogConfig)target));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			var fields = typeof(MainMenuDialogConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach (var field in fields)
			{
				if (field.FieldType != typeof(MainMenuDialogConfig.DialogConfig))
				{
					continue;
				}

				var dialog = (MainMenuDialogConfig.DialogConfig)field.GetValue(target);
				string keyPrefix = GetKeyPrefix(field);
				// Export passes each string through CleanUpText before adding it, while Localize
				// passes the raw string to I18n.Get.
				exported.Add(new LanguageData.LanguageKey(keyPrefix + ".title", LocalizationUtility.CleanUpText(dialog.title)));
				exported.Add(new LanguageData.LanguageKey(keyPrefix + ".body", LocalizationUtility.CleanUpText(dialog.body)));
				exported.Add(new LanguageData.LanguageKey(keyPrefix + ".option1", LocalizationUtility.CleanUpText(dialog.option1)));
				exported.Add(new LanguageData.LanguageKey(keyPrefix + ".option2", LocalizationUtility.CleanUpText(dialog.option2)));
			}
		}

		private string GetKeyPrefix(FieldInfo field)
		{
			// Both the type name and the field name are lower-cased, so a field's capitalisation
			// never changes its key.
			return typeof(MainMenuDialogConfig).Name.ToLower() + "." + field.Name.ToLower();
		}
	}
}
