/*
 * Creates and removes Team Foundation Server event subscriptions. The constructor checks and
 * stores a server name and a team project name. The instance methods pass those stored names to
 * static methods that do the actual work. Each static method gets an IEventService proxy for the
 * server by calling TfsServerHelper.GetServer and then GetService on the result. Subscribing
 * builds a DeliveryPreference and returns the id that the event service assigns; unsubscribing
 * needs only the server name and that id.
 */
using System;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;

namespace RALLAZO.TfsInfrastructures
{
	#region TFS Events subscription management.....

	public class TfsEventHelper
	{
		/// <summary>
		/// Null or empty names are rejected with an ArgumentException that names the parameter, so
		/// every instance method can rely on both fields being non-empty.
		/// </summary>
		public TfsEventHelper(string serverName, string projectName)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "serverName");
			}

			if (string.IsNullOrEmpty(projectName))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "projectName");
			}

			m_serverName = serverName;
			m_projectName = projectName;
		}

		/// <summary>
		/// Subscribes to the specified TFS event
		/// </summary>
		/// <param name="userId">Userid (optional)</param>
		/// <param name="eventType">Event type</param>
		/// <param name="filterExpression">Filter expression</param>
		/// <param name="address">Preference address</param>
		/// <returns>The event subscription Id</returns>
		public int Subscribe4HtmlMail(string userId, string eventType, string filterExpression, string address)
		{
			// This overload fixes delivery to HTML e-mail sent immediately; callers choose only
			// the event, filter and address.
			return Subscribe(userId, eventType, filterExpression, address, DeliverySchedule.Immediate, DeliveryType.EmailHtml);
		}

		/// <summary>
		/// Ubsubscribes the corresponding subscription
		/// </summary>
		/// <param name="subscriptionId">Subscription ID numberic</param>
		public void Unsubscribe(int subscriptionId)
		{
			// The project name plays no part here, because the subscription id on its own selects
			// what the service removes.
			Unsubscribe(m_serverName, subscriptionId);
		}

		/// <summary>
		/// Subscribes to the specified TFS event
		/// </summary>
		/// <param name="userId">Userid (optional)</param>
		/// <param name="eventType">Event type</param>
		/// <param name="filterExpression">Filter expression</param>
		/// <param name="address">Preference address</param>
		/// <param name="deliverySchedule">DeliverySchduler</param>
		/// <param name="deliveryType">DeliveryType</param>
		/// <returns>The event subscription Id</returns>
		internal int Subscribe(string userId, string eventType, string filterExpression, string address, DeliverySchedule deliverySchedule, DeliveryType deliveryType)
		{
			return Subscribe(m_serverName, m_projectName, userId, eventType, filterExpression, address, deliverySchedule, deliveryType);
		}

		public static int Subscribe4HtmlMail(string serverName, string teamProject, string userId, string eventType, string filterExpression, string address)
		{
			// The static overload builds a short-lived helper so that the constructor's checks of
			// both names still run.
			TfsEventHelper teh = new TfsEventHelper(serverName, teamProject);
			return teh.Subscribe4HtmlMail(userId, eventType, filterExpression, address);
		}

		public static void Unsubscribe(string serverName, int subscriptionId)
		{
			// A new proxy is looked up on every call; nothing is cached between calls.
			IEventService ies = getEventServiceProxy(serverName);
			ies.UnsubscribeEvent(subscriptionId);
		}

		internal static int Subscribe(string serverName, string teamProject, string userId, string eventType, string filterExpression, string address, DeliverySchedule deliverySchedule, DeliveryType deliveryType)
		{
			IEventService ies = getEventServiceProxy(serverName);
			var di = new DeliveryPreference();
			di.Address = address;
			di.Schedule = deliverySchedule;
			di.Type = deliveryType;
			// The last argument tags the subscription with the project and event type; for
			// example, project "Alpha" and event "CheckinEvent" give "Alpha:CheckinEvent". This
			// static method does not check the names itself.
			return ies.SubscribeEvent(userId, eventType, filterExpression, di, teamProject + ":" + eventType);
		}

		private static IEventService getEventServiceProxy(string serverName)
		{
			TeamFoundationServer tfs = TfsServerHelper.GetServer(serverName);
			// The explicit cast throws InvalidCastException if the returned service object does
			// not implement IEventService.
			return (IEventService)tfs.GetService(typeof(IEventService));
		}

		#region Private instance fields

		/// <summary>
		/// The constructor always overwrites these empty initial values.
		/// </summary>
		private string m_serverName = string.Empty;
		private string m_projectName = string.Empty;

		#endregion
	}

	#endregion TFS Events subscription management.................
}
