/*
 * Bundles a pathfinder with its graph, default arguments, and optional validation and extra cost
 * functions. FindPath and FindPathCost fall back to standardArguments when given none, and pass
 * the instance's extra cost function to the pathfinder on every search. ValidatePath hands a
 * path's tile list to the validation function.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace ProjectAutomata {
    public class PathfinderInstance {
        public readonly IPathfinder pathfinder;
        public readonly IPathfinderGraph graph;
        public readonly PathfinderArguments standardArguments;
        public readonly ValidatePathFunc validatePath;
        public readonly PathfinderAdditionalCostFunc additionalCostFunc;

        public PathfinderInstance(
                IPathfinder pathfinder, IPathfinderGraph graph
              , PathfinderArguments standardArguments = null, ValidatePathFunc validatePath = null, PathfinderAdditionalCostFunc additionalCostFunc = null
        ) {
            this.pathfinder = pathfinder;
            this.graph = graph;

            this.standardArguments = standardArguments;
            this.validatePath = validatePath;
            this.additionalCostFunc = additionalCostFunc;
        }

        public Path FindPath(int start, int target, PathfinderArguments arguments = null) {
            // If standardArguments is also null, the error is logged and the search still runs
            // with null arguments.
            if(arguments == null) {
                if(standardArguments == null)
                    Debug.LogError("No standard arguments specified in pathfinder instance while also queried a path search without arguments");
                arguments = standardArguments;
            }
            return pathfinder.FindPath(start, target, graph, arguments, additionalCostFunc);
        }
        
        public int FindPathCost(int start, int target, PathfinderArguments arguments = null) {
            if(arguments == null) {
                if(standardArguments == null)
                    Debug.LogError("No standard arguments specified in pathfinder instance while also queried a path search without arguments");
                arguments = standardArguments;
            }

            // The cost is read as soon as FindPath returns, so the search runs with MULTITHREADED
            // cleared; clearing it on a clone leaves the caller's or the standard arguments
            // unchanged.
            if(arguments.multithreaded) {
                var argumentsCopy = arguments.Clone();
                argumentsCopy.options &= ~PathfinderOptions.MULTITHREADED;
                arguments = argumentsCopy;
            }
            return pathfinder.FindPath(start, target, graph, arguments, additionalCostFunc).cost;
        }

        public bool ValidatePath(Path path) {
            // Instances built without a validation function throw here.
            if(validatePath == null)
                throw new NotImplementedException();
            
            return validatePath(path.tiles);
        }

        public delegate bool ValidatePathFunc(List<int> path);
    }
}
