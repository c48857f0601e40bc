/*
 * Checks the Studio application in two ways. First it is started as a program through Hosted,
 * where alt+f followed by Return in its main window must end it with exit code 0. Then, in
 * process, the splash screen's load handler and the product's plug-in list are called directly.
 */
using System;
using System.Linq;
using Garletor.MultiTerm.Desktop.Platform;
using Garletor.MultiTerm.Studio.Application;
using Xunit;

namespace Garletor.Tests
{
	/// <summary>
	/// The Studio application on the stand-in desktop platform.
	/// </summary>
	public class StudioApplicationTests
	{
		[Fact]
		public void StartsThroughTheSplashIntoTheMainWindowAndExitEndsIt()
		{
			using (var host = new Hosted())
				Assert.Equal(0, host.Run("Garletor.MultiTerm.Studio.Application.exe", "Garletor.MultiTerm.Studio.Application", "alt+f Return"));
		}

		[Fact]
		public void SplashGetsTheCopyrightAndVersionLinesAndTheProductItsPlugins()
		{
			// Called directly with the shared splash screen instead of through a form's Load
			// event.
			Program.SplashScreen_Load(StudioPlatform.SplashScreen, EventArgs.Empty);

			var messages = StudioPlatform.SplashScreen.Messages;
			var copyright = messages["copyrightMessageKey"];
			Assert.StartsWith("Copyright", copyright.Text);
			Assert.True(copyright.Font.Bold);
			// The load handler does not set a progress message.
			Assert.DoesNotContain(StudioPlatform.SplashScreen.ProgressMessageKey, messages.Keys);
			Assert.StartsWith("Version", messages["versionMessageKey"].Text);
			Assert.True(messages["versionMessageKey"].Location.Y < copyright.Location.Y);

			var product = new MultiTermStudioProduct();
			Assert.Equal(new[] { "Garletor.MultiTerm.Studio.Editor", "Garletor.MultiTerm.Studio.Catalogue", "Garletor.MultiTerm.Studio.Administrator",
				"Garletor.MultiTerm.Desktop.Platform.ServerConnectionPlugin" }, product.RequiredPlugins.Select(plugin => plugin.Id));
			// Each read of RequiredPlugins returns a new collection.
			Assert.NotSame(product.RequiredPlugins, product.RequiredPlugins);
			Assert.True(product.AllowThirdPartyPlugins);
		}
	}
}
