/*
 * Exception for issue creation without a valid component, created with a fixed message only.
 */
namespace SolvaLix.Gemini.Commons.Exception
{
	public class MissingComponentException : BaseException 
	{
		public MissingComponentException()
			: base("Cannot create Issue without specifing an valid Component.")
		{}
	}
}
