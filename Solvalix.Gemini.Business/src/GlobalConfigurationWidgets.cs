using System.Collections.Generic;
using Solvalix.Foundation.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
	/// <summary>
	/// Stores configuration values per app id, either globally or per project. Typed overloads
	/// serialize the value to JSON through ToJson.
	/// </summary>
	public class GlobalConfigurationWidgets : BaseBusiness<GlobalConfigurationWidgetData, IGlobalConfigurationWidgetDataRepository, UserContext>, IGlobalConfigurationWidgetStore
	{
		public GlobalConfigurationWidgets(IGlobalConfigurationWidgetDataRepository repository, UserContext userContext) : base(repository, userContext) { }
		// POCO
		// Global

		/// <summary>
		/// Retrieve a GlobalConfigurationWidgetData object for a given appId
		/// </summary>
		/// <param name="appId"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData Get(string appId)
		{
			return Repository.Get(appId);
		}
		/// <summary>
		/// Assign a value to an appId
		/// </summary>
		/// <param name="appId"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData Save(string appId, string value)
		{
			// This is an upsert. A missing record or one still flagged IsNew is created, and an
			// existing one has only its Value overwritten before Update.
			var data = Get(appId);
			if (data == null || data.IsNew)
				return Create(new GlobalConfigurationWidgetData() { AppId = appId, Value = value });

			data.Value = value;
			return Update(data);
		}

		/// <summary>
		/// Retrieve a GlobalConfigurationWidgetData object for a given appId
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="appId"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData<T> Get<T>(string appId)
		{
			// Null is returned when nothing is stored. The typed wrapper is built only around an
			// existing record.
			var data = Repository.Get(appId);
			return data == null ? null : new GlobalConfigurationWidgetData<T>(data);
		}
		/// <summary>
		/// Assign a value with type T to an appId
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="appId"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData<T> Save<T>(string appId, T value)
		{
			// The value is serialized with ToJson on both the create and the update path, so
			// stored values are always JSON text.
			var data = Get(appId);
			if (data == null || data.IsNew)
				return new GlobalConfigurationWidgetData<T>(Create(new GlobalConfigurationWidgetData() { AppId = appId, Value = value.ToJson() }));

			data.Value = value.ToJson();
			return new GlobalConfigurationWidgetData<T>(Update(data));
		}


		// PROJECT SCOPED
		/// <summary>
		/// Retrieve a GlobalConfigurationWidgetData object for a given appId and projectId
		/// </summary>
		/// <param name="appId"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData Get(string appId, int projectId)
		{
			return Repository.Get(appId, projectId);
		}
		/// <summary>
		/// Assign a value for a project to an appId
		/// </summary>
		/// <param name="appId"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData Save(string appId, int projectId, string value)
		{
			// Same upsert as the global Save, but the record is keyed by appId and projectId. The
			// global and project-scoped records are looked up separately.
			var data = Get(appId, projectId);
			if (data == null || data.IsNew)
				return Create(new GlobalConfigurationWidgetData() { AppId = appId, ProjectId = projectId, Value = value });

			data.Value = value;
			return Update(data);
		}


		/// <summary>
		/// Retrieve a GlobalConfigurationWidgetData object for a given appId
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="appId"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData<T> Get<T>(string appId, int projectId)
		{
			var data = Repository.Get(appId, projectId);
			return data == null ? null : new GlobalConfigurationWidgetData<T>(data);
		}

		/// <summary>
		/// Assign a value for a project with type T to an appId
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="appId"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public GlobalConfigurationWidgetData<T> Save<T>(string appId, int projectId, T value)
		{
			// Typed project-scoped upsert. Both paths wrap the saved record in
			// GlobalConfigurationWidgetData<T>.
			var data = Get(appId, projectId);
			if (data == null || data.IsNew)
				return new GlobalConfigurationWidgetData<T>(Create(
					new GlobalConfigurationWidgetData()
						{AppId = appId, ProjectId = projectId, Value = value.ToJson()}));

			data.Value = value.ToJson();
			return new GlobalConfigurationWidgetData<T>(Update(data));
		}

		/// <summary>
		/// Retrieve all project ids that have data for an APP
		/// </summary>
		/// <param name="appId"></param>
		public List<int> ProjectsWithData(string appId)
		{
			// Returns the ids of projects that hold a scoped value for this app.
			return Repository.ProjectsWithData(appId);
		}
	}
}
