/*
 * Groups request actions into tickets by origin user. The first action from a user starts a pooled
 * ticket, which is appended to the output list. Later actions from that user in the same call are
 * added to it as further deliveries. The output is the caller's preAlloc or a pooled list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class LogisticTicketFactory
    {
        private Dictionary<LogisticNetworkUser, LogisticActionTicketHandle> _tickets = new Dictionary<LogisticNetworkUser, LogisticActionTicketHandle>();


        public List<LogisticActionTicketHandle> CreateTickets(List<LogisticRequestAction> actions, List<LogisticActionTicketHandle> preAlloc = null)
        {
            ListPool<LogisticActionTicketHandle>.GetIfNull(ref preAlloc);

            foreach (LogisticRequestAction action in actions)
            {
                if (_tickets.TryGetValue(action.originUser, out LogisticActionTicketHandle ticket))
                {
                    // Add this action to existing ticket
                    ticket.AddDelivery(action);
                }
                else
                {
                    // Start new ticket
                    ticket = ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance.GetHandle();
                    ticket.Initialize(action);
                    _tickets[action.originUser] = ticket;
                    preAlloc.Add(ticket);
                }
            }
            // Emptied after each call, so grouping never spans two calls.
            _tickets.Clear();

            return preAlloc;
        }

        public List<LogisticActionTicketHandle> CreateAndStartTickets(List<LogisticRequestAction> actions, List<LogisticActionTicketHandle> preAlloc = null)
        {
            preAlloc = CreateTickets(actions, preAlloc);

            // Starts every ticket in the list, including any the caller had already placed in
            // preAlloc.
            foreach (LogisticActionTicketHandle ticket in preAlloc)
            {
                ticket.StartTicket();
            }

            return preAlloc;
        }
    }
}
