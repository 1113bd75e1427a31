/*
 * Exception for a duplicate username, created with the default message only.
 */
namespace SolvaLix.Gemini.Commons.Exception
{
	public class DuplicateUsernameException : BaseException 
	{
		public DuplicateUsernameException() : base()
		{}
	}
}
