// Stand-in for Microsoft.TeamFoundation.Server.IEventService, DeliveryPreference, DeliverySchedule
// and DeliveryType (see README): the event subscriptions of security.xml, each with the next id.
using System;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.Server
{
    public interface IEventService
    {
        int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preferences, string classification);
        void UnsubscribeEvent(int subscriptionId);
    }

    /// <summary>
    /// Only Immediate exists here; the library's enum also has Daily and Weekly.
    /// </summary>
    public enum DeliverySchedule
    {
        Immediate
    }

    /// <summary>
    /// Only EmailHtml exists here; the library's enum also has EmailPlaintext and Soap.
    /// </summary>
    public enum DeliveryType
    {
        EmailHtml
    }

    public class DeliveryPreference
    {
        public string Address { get; set; }

        public DeliverySchedule Schedule { get; set; }

        public DeliveryType Type { get; set; }
    }

    internal class EventService : IEventService
    {
        private readonly TeamFoundationServer m_Server;

        public EventService(TeamFoundationServer server)
        {
            m_Server = server;
        }

        /// <summary>An empty user id subscribes the authenticated user; mail needs an address.</summary>
        public int SubscribeEvent(string userId, string eventType, string filterExpression, DeliveryPreference preferences, string classification)
        {
            if (string.IsNullOrEmpty(eventType))
                throw Fault.Of("TF50601: The event type is missing.");
            if (preferences == null || string.IsNullOrEmpty(preferences.Address))
                throw Fault.Of("TF50602: The delivery address is missing.");
            string subscriber = string.IsNullOrEmpty(userId) ? m_Server.AuthenticatedUserName : userId;
            int id = 0;
            // The subscription is only stored in security.xml and nothing is ever sent, whereas
            // the server notifies the address of matching events.
            m_Server.Store.Update<SecurityData>(SecurityData.FileName, security =>
            {
                id = security.NextSubscriptionId++;
                security.Subscriptions.Add(new SubscriptionData
                {
                    Id = id, Subscriber = subscriber, EventType = eventType, Filter = filterExpression,
                    Address = preferences.Address, Schedule = preferences.Schedule, Type = preferences.Type,
                    Classification = classification
                });
            });
            return id;
        }

        public void UnsubscribeEvent(int subscriptionId)
        {
            m_Server.Store.Update<SecurityData>(SecurityData.FileName, security =>
            {
                if (security.Subscriptions.RemoveAll(s => s.Id == subscriptionId) == 0)
                    throw Fault.Of("TF50603: There is no subscription {0}.", subscriptionId);
            });
        }
    }
}
