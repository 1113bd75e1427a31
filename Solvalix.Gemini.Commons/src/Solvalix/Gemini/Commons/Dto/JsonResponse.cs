/*
 * Carries an outcome flag, a message and any result object, and repeats the flag as a read-only
 * lowercase success property.
 */
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class JsonResponse
    {
        public bool success => Success;

        public bool Success { get; set; }
        public string Message { get; set; }

        public object Result { get; set; }
    }
}
