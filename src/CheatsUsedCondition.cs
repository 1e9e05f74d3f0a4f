/*
 * Matches every console-command execution event without inspecting it, so any executed command
 * satisfies this condition.
 */
using ProjectAutomata.Events;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Cheat Used")]
    public class CheatsUsedCondition : HelpCondition<ConsoleCommandExecuteEvent>
    {
        protected override bool Handle(ConsoleCommandExecuteEvent e, IDictionary<string, object> arguments)
        {
            return true;
        }
    }
}
