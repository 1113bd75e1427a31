#region
using System.Collections.Generic;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Search;
using Solvalix.Gemini.Infrastructure.Helpers;

#endregion

namespace Solvalix.Gemini.Infrastructure.Managers
{
	/// <summary>
	/// Manager that deals with Testing and Test Automation Logic
	/// </summary>
	public class TestingManager : BaseManager
	{
		/// <summary>
		/// Each helper manager is built over this manager's cache and user context.
		/// </summary>
		private UserManager _userManager;
		private MetaManager _metaManager;
		private ProjectManager _projectManager;
		private CustomFieldManager _customFieldsManager;

		/// <summary>
		/// Holds all the test cases for the session
		/// </summary>
		protected Dictionary<int, TestCaseDto> _cachedTestCases;

		/// <summary>
		/// Holds all test runs for the session
		/// </summary>
		protected Dictionary<int, TestRunDto> _cachedTestRuns;

		/// <summary>
		/// Holds all test run time logs for the session
		/// </summary>
		protected Dictionary<int, TestRunTimeLogDto> _cachedTestRunTimeLogs;

		/// <summary>
		/// Initializes a new instance of the <see cref="TestingManager"/> class.
		/// </summary>
		/// <param name="manager">The manager.</param>
		public TestingManager(BaseManager manager)
			: this(manager.Cache, manager.UserContext, manager.GeminiContext)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TestingManager"/> class.
		/// </summary>
		/// <param name="cache">The cache.</param>
		/// <param name="userContext">The user context.</param>
		/// <param name="geminiContext">The gemini context.</param>
		public TestingManager(Contracts.Caching.ICacheContainer cache, UserContext userContext, Contracts.Business.IGeminiContext geminiContext)
			: base(cache, userContext, geminiContext)
		{
			// The helper managers are created eagerly, one per TestingManager, each sharing this
			// manager's cache and contexts.
			_userManager = new UserManager(this);
			_metaManager = new MetaManager(this);
			_customFieldsManager = new CustomFieldManager(this);
			_projectManager = new ProjectManager(this);
			// The session caches start empty and are filled only as items are loaded.
			_cachedTestCases = new Dictionary<int, TestCaseDto>();
			_cachedTestRuns = new Dictionary<int, TestRunDto>();
			_cachedTestRunTimeLogs = new Dictionary<int, TestRunTimeLogDto>();
		}
	}
}
