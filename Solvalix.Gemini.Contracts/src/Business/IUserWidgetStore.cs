/*
 * Declares per-user widget values keyed by user id, app id and control id. The generic Get and
 * Save overloads carry a typed value T, and the others carry a string.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
	public interface IUserWidgetStore : IBusiness<UserWidgetData, UserContext>
	{
		UserWidgetData Get(int userId, string appId, string controlId);
		UserWidgetData Save(int userId, string appId, string controlId, string value);
		UserWidgetData<T> Get<T>(int userId, string appId, string controlId);
		UserWidgetData<T> Save<T>(int userId, string appId, string controlId, T value);
	}
}
