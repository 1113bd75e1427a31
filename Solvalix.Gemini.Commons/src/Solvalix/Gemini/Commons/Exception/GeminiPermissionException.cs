/*
 * Exception for a permission failure, passing the caller's message to BaseException.
 */
namespace SolvaLix.Gemini.Commons.Exception
{
	public class GeminiPermissionException : BaseException 
	{
		public GeminiPermissionException(string message)
			: base(message)
		{			
		}
	}
}
