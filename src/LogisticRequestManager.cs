/*
 * Pool manager for logistic requests: pooled requests come from LogisticRequest.Create, returned
 * ones are reset through Clear, and the static accessor exposes this manager's localization
 * component.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 301)]
    public class LogisticRequestManager : PooledEntityManager<LogisticRequest>
    {
        public LogisticNetworkLocalization localization;

        public static LogisticNetworkLocalization networkLocalization => ((LogisticRequestManager)instance).localization;

        protected override LogisticRequest PoolConstructor() { return LogisticRequest.Create(); }

        protected override void PoolOnReturn(LogisticRequest entity) { entity.Clear(); }
    }
}
