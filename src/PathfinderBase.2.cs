namespace ProjectAutomata {
    public abstract class PathfinderBase : IPathfinder {
        public Path FindPath(int start, int target, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc) {
            // The returned path comes from the shared pool and should go back to it once the
            // caller is done with it.
            var path = Pathfinding.pathPool.Get();
            path.Initialize(start, target, arguments.postProcessDelegate);
            // With MULTITHREADED set the path is returned before the search runs; callers must
            // wait on it or poll isReady before reading tiles or cost.
            if(arguments.multithreaded) {
                Utils.ThreadPoolQueue(
                    (state) => {
                        FindPath(path, graph, arguments, additionalCostFunc);
                    }, null
                );
            } else {
                FindPath(path, graph, arguments, additionalCostFunc);
            }
            return path;
        }

        protected abstract void FindPath(Path path, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc);
    }
}
