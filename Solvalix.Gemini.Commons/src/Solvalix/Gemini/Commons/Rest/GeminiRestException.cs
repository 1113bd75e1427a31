/*
 * Exception that carries a RestError and builds its Message from it rather than from a base-class
 * message. The second constructor wraps bare exception details in a new RestError that has no
 * message of its own.
 */
namespace SolvaLix.Gemini.Commons.Rest
{
    using System;
    public class GeminiRestException : Exception
    {
        public RestError Error { get; set; }

        public GeminiRestException(RestError error)
        {
            Error = error;
        }

        public GeminiRestException(ExceptionInfo error)
        {
            Error = new RestError();
            Error.Exception = error;
        }

        /// <summary>
        /// A non-empty Error.Message comes first, followed by the inner and inner-inner messages;
        /// the inner-inner one is added only when an inner message exists. Without Error.Message,
        /// Exception.Message is used and each non-empty inner level is appended independently. With
        /// neither, the text is "Unknown error". For example, Message "Save failed", InnerMessage
        /// "Timeout" and an empty InnerInnerMessage give "Save failed\nTimeout".
        /// </summary>
        public override string Message
        {
            get
            {
                var message = "";
                if (Error != null)
                {
                    if (!string.IsNullOrEmpty(Error.Message))
                    {
                        message = Error.Message;
                        if (Error.Exception != null && !string.IsNullOrEmpty(Error.Exception.InnerMessage))
                        {
                            message = message + "\n" + Error.Exception.InnerMessage;
                            if (!string.IsNullOrEmpty(Error.Exception.InnerInnerMessage))
                            {
                                message = message + "\n" + Error.Exception.InnerInnerMessage;
                            }
                        }
                        return message;
                    }
                    if (Error.Exception != null)
                    {
                        message = Error.Exception.Message;
                        if (!string.IsNullOrEmpty(Error.Exception.InnerMessage))
                        {
                            message = message + "\n" + Error.Exception.InnerMessage;
                        }
                        if (!string.IsNullOrEmpty(Error.Exception.InnerInnerMessage))
                        {
                            message = message + "\n" + Error.Exception.InnerInnerMessage;
                        }
                        return message;
                    }
                }
                return "Unknown error";
            }
        }
    }
}
