/*
 * Exception filter that logs an unhandled action exception and replaces the result with a 500
 * response whose JSON body carries only the exception message.
 */
using Solvalix.Gemini.Infrastructure.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Filters;

namespace Solvalix.Gemini.Infrastructure.Api
{
    public class ExceptionHandlingAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            GeminiApp.LogException(context.Exception, false, "API - ");

            //format as json

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
            // ISO dates and included nulls shape how JsonNetFormatter writes the HttpError below.
            jsonSerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            jsonSerializerSettings.NullValueHandling = NullValueHandling.Include;

            // Throwing HttpResponseException hands this response to Web API as the reply, with
            // "Exception" as its reason phrase.
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError)
                                                {
                                                    Content = new ObjectContent(typeof(HttpError), new HttpError(context.Exception.Message), new JsonNetFormatter(jsonSerializerSettings)),
                                                    ReasonPhrase = "Exception"
                                                });

        }


    }
}
