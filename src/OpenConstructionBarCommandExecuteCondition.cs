/*
 * Triggers help when a construction bar command executes. A null or empty commands array matches
 * any command; otherwise the executed command must be one of them.
 */
using ProjectAutomata.Events;
using System.Linq;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Assertions;

namespace ProjectAutomata
{
	
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Construction Bar Command Execute" )]
	public class OpenConstructionBarCommandExecuteCondition : HelpCondition<ConstructionBarCommandExecuteEvent>
	{
		[GameDataObjectProperty( typeof( ConstructionBarCommand ) )]
		public ConstructionBarCommand[] commands;

		protected override bool Handle( ConstructionBarCommandExecuteEvent e, System.Collections.Generic.IDictionary<string, object> arguments )
		{
			if ( commands != null && commands.Length > 0)
			{ 
				// LINQ Contains compares with default equality, which for these assets is
				// reference identity unless overridden.
				if (!commands.Contains(e.command))
				{
					return false;
				}
			}

			return true;
		}
	}
}
