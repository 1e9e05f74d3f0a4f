/*
 * Pools TransportRequest objects and hands out TransportRequestHandle values for them through the
 * generic sequential pooled manager. New handles carry their entity, so they need no lookup. A
 * request is cleared when it returns to the pool, and after loading each stored request resolves
 * its network again.
 */
namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 200)]
    public class TransportRequestManager : SequentialPooledEntityManager<TransportRequestHandle, TransportRequest>, IWorldReadyListener
    {
        protected override TransportRequestHandle CreateHandle(TransportRequest entity, ulong id)
        {
            return new TransportRequestHandle(id, entity);
        }

        protected override ulong GetEntityId(TransportRequestHandle handle)
        {
            return handle.id;
        }

        protected override TransportRequest PoolConstructor()
        {
            return new TransportRequest();
        }

        protected override void PoolOnReturn(TransportRequest request)
        {
            request.Clear();
        }

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();

            foreach (var item in _entities)
            {
                item.Value.AfterSavegameLoad();
            }
        }
    }
}
