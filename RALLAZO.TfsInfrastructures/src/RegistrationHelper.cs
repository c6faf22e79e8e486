/*
 * Looks up service URLs registered on a Team Foundation Server for the Build tool. An instance
 * keeps the server URL and credentials and builds its registration proxy once, on first use. The
 * static methods build a fresh proxy on every call. Both paths fetch the single registration entry
 * for a tool id inside an ImpersonationHelper scope made from the credentials, then pick the
 * service interface whose name matches and return its Url. Missing or ambiguous entries and
 * unknown service names surface as RegistrationHelperException.
 */
using System;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;

namespace RALLAZO.TfsInfrastructures
{
	public sealed class RegistrationHelper
	{
		/// <summary>
		/// Cached proxy, null until RegistrationProxy is first read and then reused by every later
		/// instance lookup.
		/// </summary>
		private IRegistration m_Registration = null;
		private string m_TeamFoundationServerURL;
		private string m_UserName;
		private string m_Password;

		private const string BUILD_TOOL_ID = "Build";
		private const string VSTFS_TOOL_ID = "vstfs";
		private const string WORKITEM_TRACKING_TOOL_ID = "WorkItemTracking";
		private const string TEST_TOOLS_TOOL_ID = "TestTools";
		private const string VERSION_CONTROL_TOOL_ID = "VersionControl";

		#region Constructor

		public RegistrationHelper(string teamFoundationServerURL, string userName, string password)
		{
			this.m_TeamFoundationServerURL = teamFoundationServerURL;
			this.m_UserName = userName;
			this.m_Password = password;
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Builds the proxy on the first read only. GetRegistrationEntry(string) reads this inside
		/// its ImpersonationHelper scope, so that first creation also happens within the scope.
		/// </summary>
		private IRegistration RegistrationProxy
		{
			get
			{
				if (this.m_Registration == null)
					this.m_Registration = GetRegistrationProxy(this.m_TeamFoundationServerURL);
				return m_Registration;
			}
		}

		public string BuildStoreServiceUrl
		{
			get
			{
				return GetServiceInterface(BUILD_TOOL_ID, "BuildStoreService").Url;
			}
		}

		public string BuildControllerServiceUrl
		{
			get
			{
				return GetServiceInterface(BUILD_TOOL_ID, "BuildControllerService").Url;
			}
		}
		#endregion Properties

		/// <summary>
		/// Resolves the server object for the URL through TeamFoundationServerFactory and asks it
		/// for the IRegistration service; the cast throws if the returned object is not an
		/// IRegistration.
		/// </summary>
		private static IRegistration GetRegistrationProxy(string teamFoundationServerURL)
		{
			TeamFoundationServer teamFoundationServer = TeamFoundationServerFactory.GetServer(teamFoundationServerURL);
			return (IRegistration)teamFoundationServer.GetService(typeof(IRegistration));
		}

		#region Public Methods

		/// <summary>
		/// Counterpart of BuildStoreServiceUrl that keeps no state: each call builds its own proxy,
		/// so nothing is cached between calls.
		/// </summary>
		public static string GetBuildStoreServiceUrl(string teamFoundationServerUrl, string userName, string password)
		{
			return GetServiceInterface(BUILD_TOOL_ID, "BuildStoreService", teamFoundationServerUrl, userName, password).Url;
		}

		public static string GetBuildControllerServiceUrl(string teamFoundationServerUrl, string userName, string password)
		{
			return GetServiceInterface(BUILD_TOOL_ID, "BuildControllerService", teamFoundationServerUrl, userName, password).Url;
		}

		#endregion Public Methods

		#region Private Methods

		private ServiceInterface GetServiceInterface(string toolId, string serviceName)
		{
			RegistrationEntry registrationEntry = GetRegistrationEntry(toolId);

			return GetServiceInterface(toolId, serviceName, registrationEntry);
		}

		/// <summary>
		/// Static path: the proxy is created and queried inside the ImpersonationHelper scope,
		/// which is disposed once the entry has been returned.
		/// </summary>
		private static RegistrationEntry GetRegistrationEntry(string toolId, string teamFoundtionServerURL, string userName, string password)
		{
			if (string.IsNullOrEmpty(toolId))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "toolId");
			}

			using (Infrastructures.ImpersonationHelper impersonationHelper = new Infrastructures.ImpersonationHelper(userName, password))
			{
				IRegistration reg = GetRegistrationProxy(teamFoundtionServerURL);
				return GetRegistrationEntry(toolId, reg);
			}

		}

		/// <summary>
		/// Requires exactly one entry for the tool id; zero entries and two or more entries both
		/// throw RegistrationHelperException naming the id.
		/// </summary>
		private static RegistrationEntry GetRegistrationEntry(string toolId, IRegistration reg)
		{
			RegistrationEntry[] registrationEntryList = reg.GetRegistrationEntries(toolId);

			if (registrationEntryList.Length < 1)
			{
				throw new RegistrationHelperException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Registration does not have an entry for tool Id \"{0}\"", toolId));
			}

			if (registrationEntryList.Length > 1)
			{
				throw new RegistrationHelperException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Registration has more than one entry for tool Id \"{0}\"", toolId));
			}
			return registrationEntryList[0];
		}

		private static ServiceInterface GetServiceInterface(string toolId, string serviceName, string teamFoundationServerURL, string userName, string password)
		{
			RegistrationEntry registrationEntry = GetRegistrationEntry(toolId, teamFoundationServerURL, userName, password);

			return GetServiceInterface(toolId, serviceName, registrationEntry);
		}

		/// <summary>
		/// Scans the entry's interfaces in order and returns the first whose Name equals
		/// serviceName, ignoring case under the current culture, so "buildstoreservice" matches
		/// "BuildStoreService". No match throws RegistrationHelperException naming both the tool id
		/// and the service.
		/// </summary>
		private static ServiceInterface GetServiceInterface(string toolId, string serviceName, RegistrationEntry registrationEntry)
		{
			if (string.IsNullOrEmpty(serviceName))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "serviceName");
			}

			ServiceInterface[] serviceInterfaceCollection = registrationEntry.ServiceInterfaces;

			ServiceInterface serviceInterfaceObject = null;

			for (int i = 0; i < serviceInterfaceCollection.Length; i++)
			{
				if (serviceName.Equals(serviceInterfaceCollection[i].Name, StringComparison.CurrentCultureIgnoreCase))
				{
					serviceInterfaceObject = serviceInterfaceCollection[i];
					break;
				}
			}

			if (serviceInterfaceObject == null)
			{
				throw new RegistrationHelperException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Registration for tool Id \"{0}\" does not have a service interface entry with name \"{1}\" ", toolId, serviceName));
			}

			return serviceInterfaceObject;
		}

		/// <summary>
		/// Instance path: validates the id, then queries the cached proxy inside an
		/// ImpersonationHelper scope built from the stored credentials.
		/// </summary>
		private RegistrationEntry GetRegistrationEntry(string toolId)
		{
			if (string.IsNullOrEmpty(toolId))
			{
				throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "toolId");
			}

			using (Infrastructures.ImpersonationHelper impersonationHelper = new Infrastructures.ImpersonationHelper(this.m_UserName, this.m_Password))
			{
				return GetRegistrationEntry(toolId, this.RegistrationProxy);
			}
		}

		#endregion Private Methods
	}
}
