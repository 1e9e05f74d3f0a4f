/*
 * Sequential pooled manager for logistic action tickets: each handle pairs a ticket with its id,
 * the id is read back from handle.ticketId, new tickets are constructed directly and returned ones
 * are Cleared. After a load, the base restore runs first, and then each stored ticket gets its own
 * AfterSavegameLoad.
 */
namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 300)]
    public class LogisticTicketManager : SequentialPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>
    {
        protected override LogisticActionTicketHandle CreateHandle(LogisticActionTicket entity, ulong id)
        {
            return new LogisticActionTicketHandle(id, entity);
        }

        protected override ulong GetEntityId(LogisticActionTicketHandle handle)
        {
            return handle.ticketId;
        }

        protected override LogisticActionTicket PoolConstructor() { return new LogisticActionTicket(); }

        protected override void PoolOnReturn(LogisticActionTicket entity) { entity.Clear(); }

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();
            foreach (var entity in _entities)
            {
                entity.Value.AfterSavegameLoad();
            }
        }
    }
}
