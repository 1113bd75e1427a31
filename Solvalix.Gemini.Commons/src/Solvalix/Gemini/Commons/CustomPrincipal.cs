/*
 * Wraps a user entity as an IPrincipal: the entity passed to the constructor is kept and handed
 * back as the principal's identity.
 */
using System;
using System.Security.Principal;

namespace SolvaLix.Gemini.Commons
{
	/// <summary>
	/// CustomPrincipal - Principal object representing an user
	/// </summary>
	public class CustomPrincipal : IPrincipal
	{
		private Commons.Entity.UserEN m_ueUserEN;

		public CustomPrincipal(Commons.Entity.UserEN ueData)
		{
			m_ueUserEN = ueData;
		}

		#region IPrincipal Members
		public System.Security.Principal.IIdentity Identity
		{
			get
			{
				// The stored user entity is returned as the IIdentity itself, so UserEN has to
				// implement IIdentity for this to compile.
				return m_ueUserEN;
			}
		}

		public bool IsInRole(string strRole)
		{
			throw new global::System.Exception("IsInRole not implemented.");
		}
		#endregion
	}
}
