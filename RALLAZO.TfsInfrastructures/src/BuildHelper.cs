/*
 * Queues team builds on a Team Foundation Server and reads back details of a finished or running
 * build through the server's build controller and build store web services. The public overloads
 * that take a user name and password pass them, with the server URI, to RegistrationHelper only to
 * obtain the two service URLs; the service proxies themselves are given the process's default
 * credentials. Proxies come from the server object returned by TfsServerHelper, and each caller
 * sets Credentials and Url on a proxy before using it. The string Build returns is the build URI
 * that GetBuildNumber and GetDropLocation accept as buildUri.
 */
namespace RALLAZO.TfsInfrastructures
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Web.Services.Protocols;
    using Microsoft.TeamFoundation.Build.Proxy;
    using Microsoft.TeamFoundation.Client;

    public static class BuildHelper
    {
        // ReSharper disable FunctionTooLong
        // ReSharper disable FunctionComplexityOverflow
        public static string Build(
            string teamFoundationServerUri,
            string teamProjectName,
            string buildTypeName,
            string buildMachine,
            string buildDirectory,
            bool wait,
            string userName,
            string password)
        {
            // userName and password go no further than this helper; the build itself is queued
            // under the default credentials set in ExecuteBuild.
            var registrationHelper = new RegistrationHelper(teamFoundationServerUri, userName, password);
            // When wait is true this call blocks until the server reports a finish time for the
            // build, with no upper limit.
            var buildRequestUri = ExecuteBuild(
                teamFoundationServerUri,
                teamProjectName,
                buildTypeName,
                buildMachine,
                buildDirectory,
                wait,
                registrationHelper.BuildControllerServiceUrl,
                registrationHelper.BuildStoreServiceUrl);
            return buildRequestUri;
        }

        /// <summary>
        /// Looks the server up through TfsServerHelper on each call; callers must still set
        /// Credentials and Url on the returned proxy.
        /// </summary>
        private static BuildStore getStore(string teamFoundationServerUri)
        {
            TeamFoundationServer tfs = TfsServerHelper.GetServer(teamFoundationServerUri);
            return (BuildStore)tfs.GetService(typeof(BuildStore));
        }

        private static BuildController getController(string teamFoundationServerUri)
        {
            TeamFoundationServer teamFoundationServer = TfsServerHelper.GetServer(teamFoundationServerUri);
            return (BuildController)teamFoundationServer.GetService(typeof(BuildController));
        }

        // ReSharper disable UnusedParameter.Local
        private static string ExecuteBuild(
            string teamFoundationServerUri,
            string teamProjectName,
            string buildTypeName,
            string buildMachine,
            string buildDirectory,
            bool wait,
            string buildControllerServiceUrl,
            string buildStoreServiceUrl)
        // ReSharper restore UnusedParameter.Local
        {
            // Only the five strings that describe the build are checked; the two service URLs
            // reach the proxies unchecked.
            if (string.IsNullOrEmpty(teamFoundationServerUri))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamFoundationServerUri");
            }

            if (string.IsNullOrEmpty(teamProjectName))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamProjectName");
            }

            if (string.IsNullOrEmpty(buildTypeName))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildTypeName");
            }

            if (string.IsNullOrEmpty(buildMachine))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildMachine");
            }

            if (string.IsNullOrEmpty(buildDirectory))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildDirectory");
            }

            // One parameter object is built once and sent unchanged on every retry of the loop
            // below.
            var buildParameters = new BuildParameters();
            buildParameters.TeamFoundationServer = teamFoundationServerUri;
            buildParameters.TeamProject = teamProjectName;
            buildParameters.BuildType = buildTypeName;
            buildParameters.BuildMachine = buildMachine;
            buildParameters.BuildDirectory = buildDirectory;
            BuildController buildController = getController(teamFoundationServerUri);
            // Url is set after the proxy is obtained so its calls go to the controller URL that
            // RegistrationHelper resolved.
            buildController.Credentials = CredentialCache.DefaultCredentials;
            buildController.Url = buildControllerServiceUrl;
            
            string queueBuildUri;
            // Retries with no limit while the service refuses the request with a SOAP fault, as it
            // does while the build machine is busy; a fault that does not pass, such as an unknown
            // build type, is retried the same way. The fault is written to the console and the
            // request tried again every 500 ms. Any other exception, such as an unreachable or
            // unauthorized service, reaches the caller.
            while (true)
            { 
                try
                {
                    queueBuildUri = buildController.StartBuild(buildParameters);
                    break;
                }
                catch (SoapException e)
                {
                    Console.WriteLine(e);
                    Thread.Sleep(500);
                }
            }

            // Waiting reads the build through the store service, so it needs the store URL even
            // though the build was queued through the controller.
            if (wait)
            {
                BuildStore buildStore = getStore(teamFoundationServerUri);
                buildStore.Credentials = CredentialCache.DefaultCredentials;
                buildStore.Url = buildStoreServiceUrl;
                // A FinishTime of zero ticks is the default DateTime value and is taken as not
                // finished yet; polling every 10 s with no limit, a build that ends 95 s after
                // queuing is seen on the check at about 100 s.
                while(buildStore.GetBuildDetails(queueBuildUri).FinishTime.Ticks == 0)
                {
                    Thread.Sleep(10000);
                }
            }

            // The URI from StartBuild is returned whether or not the method waited, and is the key
            // the store lookups below expect.
            return queueBuildUri;
        }

        /// <summary>
        /// Resolves the store URL from the supplied credentials, then reads the build number
        /// through the private overload.
        /// </summary>
        public static string GetBuildNumber(string teamFoundationServerUri, string buildUri, string userName, string password)
        {
            var registrationHelper = new RegistrationHelper(teamFoundationServerUri, userName, password);
            return GetBuildNumber(teamFoundationServerUri, buildUri, registrationHelper.BuildStoreServiceUrl);
        }

        // ReSharper disable FunctionComplexityOverflow
        private static string GetBuildNumber(string teamFoundationServerUri, string buildUri, string buildStoreServiceUrl)
        // ReSharper restore FunctionComplexityOverflow
        {
            // The store URL is not checked here, so an empty value from RegistrationHelper
            // surfaces only when the proxy is called.
            if (string.IsNullOrEmpty(teamFoundationServerUri))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamFoundationServerUri");
            }

            if (string.IsNullOrEmpty(buildUri))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildUri");
            }

            BuildStore store = getStore(teamFoundationServerUri);
            store.Credentials = CredentialCache.DefaultCredentials;
            store.Url = buildStoreServiceUrl;
            // The full build record is fetched for one field; each call makes a new request, so
            // the number reflects the server at that moment.
            BuildData buildData = store.GetBuildDetails(buildUri);
            return buildData.BuildNumber;
        }

        /// <summary>
        /// Same flow as GetBuildNumber, returning the drop location instead.
        /// </summary>
        public static string GetDropLocation(string teamFoundationServerUri, string buildUri, string userName, string password)
        {
            var registrationHelper = new RegistrationHelper(teamFoundationServerUri, userName, password);
            return GetDropLocation(teamFoundationServerUri, buildUri, registrationHelper.BuildStoreServiceUrl);
        }

        // ReSharper disable FunctionComplexityOverflow
        public static string GetDropLocation(string teamFoundationServerUri, string buildUri, string buildStoreServiceUrl)
        // ReSharper restore FunctionComplexityOverflow
        {
            // This overload is public, so a caller that already knows the store URL can skip
            // RegistrationHelper; the URL is still not validated.
            if (string.IsNullOrEmpty(teamFoundationServerUri))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamFoundationServerUri");
            }

            if (string.IsNullOrEmpty(buildUri))
            {
                throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "buildUri");
            }

            BuildStore store = getStore(teamFoundationServerUri);
            store.Credentials = CredentialCache.DefaultCredentials;
            store.Url = buildStoreServiceUrl;
            // DropLocation is returned as the server reports it, which may be before the build has
            // produced any output if it has not finished.
            BuildData buildData = store.GetBuildDetails(buildUri);
            return buildData.DropLocation;
        }
    }
}
