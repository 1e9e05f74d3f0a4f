using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Records a path placed on a network, by its tile indices.
    /// </summary>
    public class PathPlacedGameAction
    {
        public PathPlacedGameAction(List<int> path)
        {
            this.path = path;
        }

        public List<int> path { get; set; }
    }
}
