using System;
using System.Windows.Forms;
using Garletor.Tools.Chainer.Customisation;
using Garletor.Tools.Chainer.DataCollection;
using Garletor.Tools.Common;

namespace Garletor.Examples.Chainer
{
	/// <summary>
	/// Example of the chainer libraries: hosts a data collector control with the UI suppressed, then
	/// asks each spy one question.
	/// Usage: Chainer.exe productCode folder fileName xmlFile registryValuePath alternateViewValuePath
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			ChainerServices.UILevel=UserInterfaceLevel.Silent;
			using (var form=new Form())
			{
				var collector=new CollectorControl();
				collector.Finished+=(sender, e) => Console.WriteLine(e);
				form.Controls.Add(collector);
				collector.Run(1, WorkflowDirection.Backwards);
			}

			var product=new Guid(args[0]);
			var files=ChainerServices.FileInfo;
			files.SearchDepth=FileSpy.SEARCHALL;
			Console.WriteLine("Product installed: {0}, version at least 1.0: {1}", ChainerServices.ProductInfo.IsInstalled(product),
				ChainerServices.ProductInfo.IsAtLeastVersion(product, new Version(1, 0)));
			Console.WriteLine("Files in {0}: {1}; {2} found at {3}", args[1], files.FileCount(new PathString(args[1])), args[2],
				files.FindFile(new PathString(args[1]), new PathString(args[2])));
			Console.WriteLine("Elements under the root of {0}: {1}", args[3],
				ChainerServices.CreateXMLInfo(new PathString(args[3])).SubelementCount("/*"));
			Console.WriteLine("{0} = {1}", args[4], ChainerServices.RegistryInfo.GetValue(args[4]));
			var system=ChainerServices.SystemInfo;
			Console.WriteLine("OS version {0}, 64-bit: {1}, Chainer running: {2}", system.VersionNumber, system.Is64BitOS,
				system.IsProcessRunning("Chainer"));
			Console.WriteLine("OS product {0}, service pack {1}, workgroup '{2}', shutdown privilege granted: {3}, enabled: {4}",
				system.OSProduct, system.ServicePackMajor, system.WorkGroup, system.PrivilegeIsGranted(Privilege.Shutdown),
				system.PrivilegeIsEnabled(Privilege.Shutdown));
			Console.WriteLine("{0} (alternate view) = {1}", args[5], ChainerServices.RegistryInfo.GetValue(args[5], RegistrySpy.View.Alternate));
		}
	}
}
