/*
 * Serializable error payload that pairs an HTTP status with a message and optional ExceptionInfo.
 * The constructors cover a status alone, a status plus an exception, and a status plus a message.
 * The factory methods return fixed combinations for 500, 400 and 409 responses.
 */
namespace SolvaLix.Gemini.Commons.Rest
{
    using System;
    using System.Net;
    using System.Xml.Serialization;

    [Serializable]
    [XmlType("RestError")]
    public class RestError
    {
        private string _message;
        private HttpStatusCode _type;

        public RestError() {}

        public RestError(HttpStatusCode type)
        {
            Type = type;
        }

        /// <summary>
        /// Keeps ex.Message plus a flattened copy of ex with up to two levels of inner exceptions.
        /// A null ex throws NullReferenceException.
        /// </summary>
        public RestError(HttpStatusCode type, Exception ex)
        {
            Type = type;
            Message = ex.Message;
            var info = new ExceptionInfo(ex);
            Exception = info;
        }


        public RestError(HttpStatusCode type, string message)
        {
            Type = type;
            Message = message;
        }

        /// <summary>
        /// Produces a populated 500 InternalServerError with a generic message, not a blank
        /// instance.
        /// </summary>
        public static RestError Empty()
        {
            return new RestError {Type = HttpStatusCode.InternalServerError, Message = "Possible internal server error"};
        }

        public static RestError InvalidRequest()
        {
            return new RestError {Type = HttpStatusCode.BadRequest, Message = "Bad request - unable to process"};
        }

        /// <summary>
        /// Uses 409 Conflict with the caller's message.
        /// </summary>
        public static RestError MissingData(string message)
        {
            return new RestError {Type = HttpStatusCode.Conflict, Message = message};
        }

        public ExceptionInfo Exception { get; set; }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public HttpStatusCode Type
        {
            get => _type;
            set => _type = value;
        }
    }
}
