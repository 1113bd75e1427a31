/*
 * Builds one client for each of seven service areas, all against the same base address and login
 * details, and keeps their connection settings in step. The constructor creates each client and
 * gives it the same Windows-authentication flag and the process's default credentials.
 * SetProxyServer and the ResponseType setter then push one setting to all seven. The properties
 * hand out these shared instances, so a client built elsewhere gets none of these settings.
 */
using System;
using System.Text;
using SolvaLix.Gemini.Commons.Rest;

namespace SolvaLix.Gemini.WebServices
{
	public class ServiceManager
	{
		private AdminService admin;
		private AlertsService alerts;
		private CustomFieldsService customFields;
		private GroupsService groups;
		private IssuesService issues;
		private ProjectsService projects;
		private UsersService users;
		private RestConstants.ResponseType responseType;

		public ServiceManager(string url, string username, string password, string apiKey, bool windowsAuthentication)
		{
			if (url.EndsWith("/"))
				url = url.Substring(0, url.Length - 1);

			admin = new AdminService(url, username, password, apiKey);
			SetService(admin, windowsAuthentication);

			alerts = new AlertsService(url, username, password, apiKey);
			SetService(alerts, windowsAuthentication);

			customFields = new CustomFieldsService(url, username, password, apiKey);
			SetService(customFields, windowsAuthentication);

			groups = new GroupsService(url, username, password, apiKey);
			SetService(groups, windowsAuthentication);

			issues = new IssuesService(url, username, password, apiKey);
			SetService(issues, windowsAuthentication);

			projects = new ProjectsService(url, username, password, apiKey);
			SetService(projects, windowsAuthentication);

			users = new UsersService(url, username, password, apiKey);
			SetService(users, windowsAuthentication);
		}

		/// <summary>
		/// Leaves every service field null; being private, it stops outside code from making a
		/// manager that has no services.
		/// </summary>
		private ServiceManager()
		{
		}

		/// <summary>
		/// The credentials are the running process's defaults whichever way the flag is set, so the
		/// flag alone decides how each service uses them.
		/// </summary>
		private void SetService(BaseService service, bool windowsAuthentication) {
			service.WindowsAuthentication = windowsAuthentication;
			service.Credentials = System.Net.CredentialCache.DefaultCredentials;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of the string with MD5 and returns the 16-byte digest as Base64,
		/// which is always 24 characters long.
		/// </summary>
		private string GetHash(string sVal)
		{
			System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

			// Convert a string to utf8 bytes array.
			byte[] data;
			System.Text.UTF8Encoding utf8Encoder = new System.Text.UTF8Encoding();
			data = md5.ComputeHash(utf8Encoder.GetBytes(sVal));

			return Convert.ToBase64String(data);
		}

		/// <summary>
		/// Set the proxy server to be used, to proxy all requests
		/// </summary>
		/// <param name="proxyServerName"></param>
		public void SetProxyServer(string proxyServerName)
		{
			// Each service gets its own WebProxy object, all pointing at the same server name.
			admin.Proxy = new System.Net.WebProxy(proxyServerName);
			alerts.Proxy = new System.Net.WebProxy(proxyServerName);
			customFields.Proxy = new System.Net.WebProxy(proxyServerName);
			groups.Proxy = new System.Net.WebProxy(proxyServerName);
			issues.Proxy = new System.Net.WebProxy(proxyServerName);
			projects.Proxy = new System.Net.WebProxy(proxyServerName);
			users.Proxy = new System.Net.WebProxy(proxyServerName);

		}

		/// <summary>
		/// Gets or sets the response type
		/// </summary>
		public RestConstants.ResponseType ResponseType
		{
			get
			{
				return responseType;
			}
			set
			{
				// Keeps the value so the getter can return it, then the chained assignment copies
				// it to all seven services. Until this setter runs, the getter returns the enum's
				// default value.
				responseType = value;
				admin.ResponseType = alerts.ResponseType = customFields.ResponseType = groups.ResponseType
					= issues.ResponseType = projects.ResponseType = users.ResponseType = value;
			}
		}

		/// <summary>
		/// Gets the AdminService.
		/// </summary>
		public AdminService AdminService
		{
			get
			{
				return admin;
			}
		}

		#region WebServices
		/// <summary>
		/// Gets the AlertsService.
		/// </summary>
		public AlertsService AlertsService
		{
			get
			{
				return alerts;
			}
		}
		/// <summary>
		/// Gets the CustomFieldsService.
		/// </summary>
		public CustomFieldsService CustomFieldsService
		{
			get
			{
				return customFields;
			}
		}
		/// <summary>
		/// Gets the GroupsService.
		/// </summary>
		public GroupsService GroupsService
		{
			get
			{
				return groups;
			}
		}
		/// <summary>
		/// Gets the IssuesService.
		/// </summary>
		public IssuesService IssuesService
		{
			get
			{
				return issues;
			}
		}
		/// <summary>
		/// Gets the ProjectsService
		/// </summary>
		public ProjectsService ProjectsService
		{
			get
			{
				return projects;
			}
		}
		/// <summary>
		/// Gets the UsersService.
		/// </summary>
		public UsersService UsersService
		{
			get
			{
				return users;
			}
		}
		#endregion
	}
}
