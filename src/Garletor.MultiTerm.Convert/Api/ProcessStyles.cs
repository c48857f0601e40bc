namespace Garletor.MultiTerm.Convert.Api
{
	/// <summary>
	/// How a conversion is run.
	/// </summary>
	public enum ProcessStyles
	{
		/// <summary>
		/// The user chooses the format, the files and starts the conversion in the wizard.
		/// </summary>
		CompleteWizard
	}
}
