/*
 * Stores per-user widget values keyed by user id, app id and control id, either as raw strings or
 * as typed values turned into strings with ToJson and wrapped in UserWidgetData<T>. Both Save
 * methods look the record up first, then create a new one or update the found one through the
 * inherited Create and Update.
 */
using Solvalix.Foundation.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
    public class UserWidgets : BaseBusiness<UserWidgetData, IUserWidgetDataRepository, UserContext>, IUserWidgetStore
    {
        public UserWidgets(IUserWidgetDataRepository repository, UserContext userContext) : base(repository, userContext) { }


        
        public UserWidgetData Get(int userId, string appId, string controlId)
        {
            return Repository.Get(userId, appId, controlId);
        }


        
        public UserWidgetData Save(int userId, string appId, string controlId, string value)
        {
            var widget = Get(userId, appId, controlId);

            // A missing record, or one flagged IsNew, is created fresh from the arguments.
            // Otherwise only Value changes and the existing record is updated.
            if (widget == null || widget.IsNew)
            {
                return Create(new UserWidgetData { UserId = userId, AppId = appId, ControlId = controlId, Value = value });
            }

            widget.Value = value;

            return Update(widget);
        }

        
        public UserWidgetData<T> Get<T>(int userId, string appId, string controlId)
        {
            var userWidget = Repository.Get(userId, appId, controlId);

            // A missing record gives null rather than an empty wrapper, so callers must
            // null-check.
            if (userWidget == null)
            {
                return null;
            }

            return new UserWidgetData<T>(userWidget);
        }


        
        public UserWidgetData<T> Save<T>(int userId, string appId, string controlId, T value)
        {
            // This resolves to the non-generic Get, because T can't be inferred from these
            // arguments. The untyped record is checked here and then wrapped.
            var widget = Get(userId, appId, controlId);

            if (widget == null || widget.IsNew)
            {
                return new UserWidgetData<T>(Create(new UserWidgetData { UserId = userId, AppId = appId, ControlId = controlId, Value = value.ToJson() }));
            }
            
            widget.Value = value.ToJson();

            return new UserWidgetData<T>(Update(widget));
        }
    }
}
