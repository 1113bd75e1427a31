/*
 * Exception for mismatched ids, passing a caller-supplied message to BaseException.
 */
namespace SolvaLix.Gemini.Commons.Exception
{
	public class GeminiIdMismatchException : BaseException 
	{
		public GeminiIdMismatchException(string message)
			: base(message)
		{}
	}
}
