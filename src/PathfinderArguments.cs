/*
 * Holds the settings for one path search: option flags, which the boolean properties test bit by
 * bit, plus a panic value, heuristic, extra cost function, post-process delegate and indexing
 * method. A new instance starts with panic 10000 and the shared Manhattan heuristic. CopyTo writes
 * the fields into an existing object and Clone writes them into a new one. reverseIteration is not
 * copied, so copies keep false.
 */
namespace ProjectAutomata {
    public class PathfinderArguments {
        public PathfinderOptions options;
        public PathPostProcessDelegate postProcessDelegate;
        public int panic;
        public PathfinderHeuristics heuristics;
        public PathfinderAdditionalCostFunc additionalCostFnc;
        public NodeIndexingMethod indexingMethod;
        public bool reverseIteration;

        /// <summary>
        /// Created once, on first construction, and shared by every instance.
        /// </summary>
        private static PathfinderHeuristics manhattanHeruistics;

        public PathfinderArguments() {
            panic = 10000;
            if(manhattanHeruistics == null) {
                manhattanHeruistics = new PathfinderHeuristics(Pathfinding.ManhattanHeuristic);
            }
            this.heuristics = manhattanHeruistics;
        }

        public bool prohibitNon45DegreeTurns => (options & PathfinderOptions.PROHIBIT_NON_45DEGREE_TURNS) != 0;
        public bool reversedPath => (options & PathfinderOptions.REVERSED_PATH) != 0;
        public bool multithreaded => (options & PathfinderOptions.MULTITHREADED) != 0;
        public bool disableNonAdjacent => (options & PathfinderOptions.DISABLE_NON_ADJACENT) != 0;
        public bool analysis => (options & PathfinderOptions.ANALYSIS) != 0;
        public bool useCache => (options & PathfinderOptions.USE_CACHE) != 0;

        public virtual PathfinderArguments Clone() {
            return CopyTo(new PathfinderArguments());
        }

        /// <summary>
        /// Returns the target so the call can be chained, as Clone does.
        /// </summary>
        public virtual PathfinderArguments CopyTo(PathfinderArguments arguments) {
            arguments.options = this.options;
            arguments.postProcessDelegate = this.postProcessDelegate;
            arguments.panic = this.panic;
            arguments.additionalCostFnc = this.additionalCostFnc;
            arguments.heuristics = this.heuristics;
            arguments.indexingMethod = this.indexingMethod;
            return arguments;
        }
    }
}
