/*
 * View model for one objective row in the tutorial UI, deriving its active, completed and
 * not-completed states from the tutorial manager's current step.
 */
using System;


namespace ProjectAutomata
{
    public class TutorialObjectiveViewModel
    {
        public int Order {get; set;}
        public TutorialObjective objective { get; set; }
        
        public string objectiveDescription { get; set; }
        public bool isActive
        {
            get
            {
                TutorialStep step = ManagerBehaviour<TutorialManager>.instance.step;
                TutorialObjective firstActiveObjective = null;
                int index = Array.IndexOf(step.objectives, ManagerBehaviour<TutorialManager>.instance.objective);
                if (index < 0)
                {
                    return false;
                }
                
                // Scans forward from the current objective to the first one shown in the UI, so a
                // hidden current objective makes the next visible one active; e.g. with [A
                // visible, B hidden, C visible] and B current, C is active.
                for (; index < step.objectives.Length; index++)
                {
                    TutorialObjective objective = step.objectives[index];
                    if (objective.visibleInTutorialUI)
                    {
                        firstActiveObjective = objective;
                        break;
                    }
                }
                return objective == firstActiveObjective;
            }
        }

        public bool isCompleted
        {
            get
            {
                // An active row is neither completed nor not-completed, so exactly one of the
                // three flags is true.
                return !isActive && ManagerBehaviour<TutorialManager>.instance.IsObjectiveCompleted(objective);
            }
        }

        public bool isNotCompleted
        {
            get
            {
                return !isActive && !ManagerBehaviour<TutorialManager>.instance.IsObjectiveCompleted(objective);
            }
        }
    }
}
