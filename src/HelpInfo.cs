/*
 * One help entry asset: its category, text and optional image. It also holds a GUID created when
 * the asset is made, which HelpManager uses to build its cross-save dismissal key.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Info", menuName = "Rise of Industry/Help/Info" )]
	[SavegameGameDataObject( gameDataType = "helpInfos" )]
	public class HelpInfo : ScriptableObject, IGameDataObject {
		[FormerlySerializedAs( "category" ), GameDataObjectProperty( typeof( HelpCategory ) )]
		public HelpCategory _category;

		[TextArea]
		public string info;
		public Texture image;
		
		[NonLocalizedField]
		public string guid = Guid.NewGuid().ToString();

		public string groupName => _category.groupName;

		public DataCategory category => _category;
	}
}
