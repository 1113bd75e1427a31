/*
 * Root exception type for the library, with message and no-message constructors.
 */
using System;

namespace SolvaLix.Gemini.Commons.Exception
{
	public class BaseException : System.Exception 
	{
		public BaseException(string message)	: base(message)
		{}

		public BaseException() : base() // Call params-less base constructor
		{}
	}
}
