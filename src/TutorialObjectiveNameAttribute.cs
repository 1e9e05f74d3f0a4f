/*
 * Class attribute that gives an objective type the display name returned by
 * TutorialObjective.GetDisplayNameForType.
 */
using System;

namespace ProjectAutomata
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TutorialObjectiveNameAttribute : Attribute
    {
        public TutorialObjectiveNameAttribute(string name)
        {
            this.name = name;
        }

        public string name { get; set; }
    }
}
