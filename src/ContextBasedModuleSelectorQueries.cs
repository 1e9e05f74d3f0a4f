using System;
using UnityEngine.Events;

namespace ProjectAutomata {
  public static class ContextBasedModuleSelectorQueries {
    /// <summary>
    /// Listeners set tabEnabled of the result they are given.
    /// </summary>
    [Serializable]
    public class Query : UnityEvent<QueryResult> {
    }

    public class QueryResult {
      public bool tabEnabled;
    }
  }
}
