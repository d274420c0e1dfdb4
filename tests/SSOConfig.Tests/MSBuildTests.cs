/*
 * Runs msbuild through dotnet on example/SSOConfig.proj to drive the tool's MSBuild targets in a
 * child process. Each test instance has its own store folder, passed to the child, plus a scratch
 * folder for outputs.
 */
using System;
using System.IO;
using Xunit;

namespace SSOConfig.Tests
{
	public class MSBuildTests
	{
		private readonly string store = Run.NewFolder();
		private readonly string folder = Run.NewFolder();

		private int MSBuild(out string output, params string[] args)
		{
			// The tasks are taken from the build of the same configuration as these tests
			string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
			string[] all = new string[args.Length + 5];
			all[0] = "msbuild";
			all[1] = Path.Combine(Run.Root, "example", "SSOConfig.proj");
			// Without this flag, MSBuild may leave build nodes running after each call.
			all[2] = "-nodeReuse:false";
			all[3] = "-nologo";
			all[4] = "-p:Configuration=" + configuration;
			args.CopyTo(all, 5);
			return Run.Dotnet(store, out output, all);
		}

		[Fact]
		public void Tasks_CreateExportAndGenerate()
		{
			string output;
			string copyPath = Path.Combine(folder, "copy.xml");
			string classPath = Path.Combine(folder, "Orders.cs");
			string assemblyPath = Path.Combine(folder, "Contoso.Orders.dll");

			// The build log is passed as the assertion message, so a failing target shows its
			// output.
			Assert.True(MSBuild(out output, "-t:CreateSSOApplication", "-p:ConfigFilePath=Orders.xml") == 0, output);
			Assert.True(MSBuild(out output, "-t:ExportSSOApplication", "-p:SSOApplicationName=Orders", "-p:ConfigFilePath=" + copyPath) == 0, output);
			Assert.Equal(-3, SSOApplication.LoadFromXml(copyPath).GetFieldValue("MaxRetries"));

			// Generate=Class reads the application from the store by name, while the Assembly run
			// below reads it from the XML file.
			Assert.True(MSBuild(out output, "-t:GenerateSSOConfig", "-p:Generate=Class", "-p:SSOApplicationName=Orders", "-p:OutputPath=" + classPath, "-p:TargetNamespace=Contoso") == 0, output);
			Assert.Contains("public static global::System.Boolean Enabled", File.ReadAllText(classPath));
			Assert.True(MSBuild(out output, "-t:GenerateSSOConfig", "-p:Generate=Assembly", "-p:ConfigFilePath=Orders.xml", "-p:OutputPath=" + assemblyPath, "-p:TargetNamespace=Contoso") == 0, output);
			Assert.True(File.Exists(assemblyPath));
		}

		[Fact]
		public void GenerateSSOConfig_WithNeitherSource_LogsItsError()
		{
			string output;
			// Neither SSOApplicationName nor ConfigFilePath is given, so the task has no source to
			// load.
			Assert.NotEqual(0, MSBuild(out output, "-t:GenerateSSOConfig", "-p:Generate=Class", "-p:OutputPath=" + Path.Combine(folder, "X.cs"), "-p:TargetNamespace=Contoso"));
			Assert.Contains("GenerateSSOConfig: unable to load SSO Application", output);
		}
	}
}
