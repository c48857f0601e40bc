using System.Collections.Generic;

namespace Garletor.Tools.Common
{
	/// <summary>
	/// The chain's store of named values, shared between its steps.
	/// </summary>
	public class SymbolTable : Dictionary<string, object>
	{
	}
}
