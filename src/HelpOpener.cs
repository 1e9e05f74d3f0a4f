/*
 * Button component that opens one fixed help entry on demand and deactivates itself when the
 * difficulty disables help buttons.
 */
using UnityEngine;

namespace ProjectAutomata {

	public class HelpOpener : MonoBehaviour {

		[GameDataObjectProperty( typeof( HelpInfo ) )]
		public HelpInfo help;

		private void Awake() {
			if ( !ManagerBehaviour<GameParametersManager>.instance.difficulty.showHelpButtons ) {
				gameObject.SetActive( false );
			}
		}

		public void OpenHelp() {
			if ( help ) {
				HelpManager.instance.Show( help );
			}
		}
	}
}
