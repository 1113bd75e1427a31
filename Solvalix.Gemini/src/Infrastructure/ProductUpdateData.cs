/*
 * Stored product update payload with its message, revision time and raw JSON.
 */
using System;

namespace Solvalix.Gemini.Infrastructure
{
    public class ProductUpdateData
    {
        public string Message { get; set; }
        public DateTime Revised { get; set; }
        public string RawData { get; set; }
    }
}
