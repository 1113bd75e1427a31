using System.Collections.Specialized;
using System.Data.SqlClient;
using Dapper;

namespace Solvalix.Gemini.Extensibility.Apps
{
	/// <summary>
	/// Provides a means to present a simple HTML page on the embedded app tab
	/// </summary>
	public abstract class PageWidget : AppWidget
	{
		public abstract WidgetResult GetTitle(PageWidgetArguments args);

		public abstract WidgetResult GetContent(PageWidgetArguments args);

		/// <summary>
		/// Page widgets handle no buttons, so every action returns a null result.
		/// </summary>
		public override WidgetResult OnButtonAction(WidgetArguments args, string action, NameValueCollection form)
		{
			return null;
		}
	}
}
