/*
 * Runs the console tool as a separate dotnet process and checks its exit code and combined output.
 * xUnit makes a new instance for each test, so the store and folder fields give every test its own
 * empty store and scratch folder. The store reaches the child through Run.Console, so this
 * process's environment is left alone.
 */
using System.IO;
using Xunit;

namespace SSOConfig.Tests
{
	public class ConsoleTests
	{
		private readonly string store = Run.NewFolder();
		private readonly string folder = Run.NewFolder();
		private readonly string example = Path.Combine(Run.Root, "example", "Orders.xml");

		[Fact]
		public void SaveToSSO_ReplacesTheApplication_AndCopyFromSSO_ReadsItBack()
		{
			string output;
			Assert.Equal(0, Run.Console(store, out output, "/SaveToSSO", "/ConfigFilePath=" + example));

			// A second save replaces the application: a field dropped and a value changed
			SSOApplication changed = SSOApplication.LoadFromXml(example);
			// Drops Fields[0], which is ServiceUrl in the example, and keeps four. The new
			// Fields[0] is MaxRetries, so its value becomes 7.
			changed.Fields = new Field[] { changed.Fields[1], changed.Fields[2], changed.Fields[3], changed.Fields[4] };
			changed.Fields[0].Value = "7";
			string changedPath = Path.Combine(folder, "changed.xml");
			changed.SaveToXml(changedPath);
			// Uses '-' where the first run used '/', so both prefixes must be accepted.
			Assert.Equal(0, Run.Console(store, out output, "-SaveToSSO", "-ConfigFilePath=" + changedPath));

			string copyPath = Path.Combine(folder, "copy.xml");
			Assert.Equal(0, Run.Console(store, out output, "/CopyFromSSO", "/ApplicationName=Orders", "/ConfigFilePath=" + copyPath));
			SSOApplication copy = SSOApplication.LoadFromXml(copyPath);

			Assert.Equal("Settings of the order service", copy.Description);
			Assert.Equal("orders@example.com", copy.ContactInfo);
			Assert.Equal("Order Users", copy.UserGroup);
			Assert.Equal("SSO Administrators", copy.AdminGroup);
			// ServiceUrl must be gone after the copy, which shows the second save replaced the
			// application instead of merging into it.
			Assert.Equal(new[] { "MaxRetries", "BatchSize", "Enabled", "Password" }, System.Array.ConvertAll(copy.Fields, f => f.Name));
			Assert.Equal(new[] { "System.Int32", "System.UInt32", "System.Boolean", "System.String" }, System.Array.ConvertAll(copy.Fields, f => f.Type));
			Assert.Equal(new[] { false, false, false, true }, System.Array.ConvertAll(copy.Fields, f => f.Masked));
			Assert.Equal(7, copy.GetFieldValue("MaxRetries"));
			// 250u, not 250: the boxed UInt32 is not equal to a boxed Int32, so the field must
			// come back in its declared type.
			Assert.Equal(250u, copy.GetFieldValue("BatchSize"));
			Assert.Equal(true, copy.GetFieldValue("Enabled"));
			Assert.Equal("s3cret", copy.GetFieldValue("Password"));
		}

		[Fact]
		public void GenerateClass_FromSSO_WritesAPropertyThatReadsEachField()
		{
			string output;
			string classPath = Path.Combine(folder, "Orders.cs");
			Run.Console(store, out output, "/SaveToSSO", "/ConfigFilePath=" + example);
			Assert.Equal(0, Run.Console(store, out output, "/GenerateClass", "/ApplicationName=Orders", "/ClassPath=" + classPath, "/Namespace=Contoso.Settings"));

			string source = File.ReadAllText(classPath);
			Assert.Contains("namespace Contoso.Settings", source);
			Assert.Contains("public static class Orders", source);
			Assert.Contains("public static global::System.UInt32 BatchSize", source);
			Assert.Contains("return (global::System.Int32) global::SSOConfig.SSOApplication.LoadFromSSO(\"Orders\").GetFieldValue(\"MaxRetries\");", source);
			// The placeholder field that SaveToSSO stores (see LibraryTests) must not become a
			// property.
			Assert.DoesNotContain("__dummyField", source);
		}

		[Fact]
		public void QuestionMark_PrintsEveryAction()
		{
			string output;
			Assert.Equal(0, Run.Console(store, out output, "/?"));
			foreach (string action in new[] { "/SaveToSSO", "/CopyFromSSO", "/GenerateClass", "/GenerateAssembly", "/name=value" })
			{
				Assert.Contains(action, output);
			}
		}

		/// <summary>
		/// The last code is the stub's ApplicationNotExists, 0xC0002A04, printed as a signed int.
		/// The second case expects both missing sources named in one message.
		/// </summary>
		[Theory]
		[InlineData("ClassPath argument required", "/GenerateClass", "/Namespace=N", "/ApplicationName=Orders")]
		[InlineData("Missing argument: ConfigFilePath, ApplicationName", "/GenerateAssembly", "/AssemblyName=a.dll", "/Namespace=N")]
		[InlineData("Application config file not found", "/SaveToSSO", "/ConfigFilePath=missing.xml")]
		[InlineData("SSO error - code: -1073731068", "/CopyFromSSO", "/ApplicationName=Unknown", "/ConfigFilePath=out.xml")]
		public void Mistakes_FailWithTheirMessage(string message, params string[] args)
		{
			string output;
			Assert.NotEqual(0, Run.Console(store, out output, args));
			Assert.Contains(message, output);
		}
	}
}
