/*
 * Base class for widgets. It holds the widget's app id, control id, location and debug flag, plus
 * a connection string used by three Dapper query helpers. SetConnectionString must be called
 * before any helper runs, because each helper opens its own connection from that string and
 * disposes it after one call. Subclasses must implement OnButtonAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Dapper;

namespace Solvalix.Gemini.Extensibility.Apps
{
	public abstract class AppWidget : IWidget
	{
		/// <summary>
		/// Stays null until SetConnectionString is called.
		/// </summary>
		private String _connectionString;

		public String AppId { get; set; }

		public String ControlId { get; set; }

		public WidgetLocation Location { get; set; }

		public Boolean DebugMode { get; set; }

		public void SetConnectionString(String connectionString)
		{
			_connectionString = connectionString;
		}

	    protected readonly string UnlicensedMessage = "<a href='http://www.addons-vendor.example?app=1'>Add-on requires license</a>";

        /// <summary>
        /// A widget action like a HTML button, falls in here. action is the name of the button clicked
        /// </summary>
        public abstract WidgetResult OnButtonAction(WidgetArguments args, String action, NameValueCollection form);

	    public IEnumerable<T> RunQuery<T>(string sql, object param = null)
	    {
		    IEnumerable<T> result;

			using(var connection = SQLService.CreateConnection(_connectionString))
			{
				connection.Open();

				// Dapper's Query buffers results by default, so the returned sequence can still be
				// read after the connection is disposed.
				result = connection.Query<T>(sql, param);
			}

		    return result;
	    }

	    public IEnumerable<dynamic> RunQuery(string sql, object param = null)
	    {
		    IEnumerable<dynamic> result;

		    using (var connection = SQLService.CreateConnection(_connectionString))
		    {
			    connection.Open();

			    result = connection.Query(sql, param);
		    }

		    return result;
	    }

	    public int ExecuteQuery(string sql, object param = null)
	    {
		    int result;

		    using (var connection = SQLService.CreateConnection(_connectionString))
		    {
			    connection.Open();

			    // Execute returns the number of rows affected.
			    result = connection.Execute(sql, param);
		    }

		    return result;
	    }
	}
}
