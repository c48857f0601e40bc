using System;
using System.Security.Principal;

namespace Garletor.Tools.Msi
{
	/// <summary>
	/// A product code and where to look for it: the machine, a user, or both.
	/// </summary>
	public class InstanceParameters
	{
		/// <summary>
		/// Names the product, the user and the contexts to search.
		/// </summary>
		public InstanceParameters(Guid product, SecurityIdentifier user, API.InstallContext context)
		{
			Product=product;
			User=user;
			Context=context;
		}

		/// <summary>
		/// The product code.
		/// </summary>
		public Guid Product {get;}

		internal SecurityIdentifier User {get;}

		internal API.InstallContext Context {get;}
	}
}
