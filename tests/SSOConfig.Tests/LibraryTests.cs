/*
 * Calls the SSOConfig library in this process, using the example Orders.xml. The store stub reads
 * SSO_STORE on each access, so the constructor points it at a fresh folder before every test. The
 * last test passes that same folder to the console child, so the assembly it builds and loads here
 * reads the values the child saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace SSOConfig.Tests
{
	// These tests share the process's SSO_STORE variable, so they don't run in parallel
	[Collection("SSO store")]
	public class LibraryTests
	{
		private readonly string folder = Run.NewFolder();
		private readonly string example = Path.Combine(Run.Root, "example", "Orders.xml");

		public LibraryTests()
		{
			// xUnit runs the constructor once per test, so each test starts with an empty store.
			Environment.SetEnvironmentVariable("SSO_STORE", Run.NewFolder());
		}

		[Fact]
		public void SSOApplication_XmlRoundTrip_KeepsEveryFieldInItsType()
		{
			SSOApplication app = SSOApplication.LoadFromXml(example);
			string path = Path.Combine(folder, "saved.xml");
			app.SaveToXml(path);
			SSOApplication saved = SSOApplication.LoadFromXml(path);

			saved.Validate();
			Assert.Equal("Orders", saved.Name);
			// The example holds five fields in the order ServiceUrl, MaxRetries, BatchSize,
			// Enabled, Password, and the last one is masked.
			Assert.Equal(5, saved.Fields.Length);
			Assert.True(saved.Fields[4].Masked);
			Assert.Equal("https://orders.example.com/api", saved.GetFieldValue("ServiceUrl"));
			Assert.Equal(-3, saved.GetFieldValue("MaxRetries"));
			Assert.Equal(250u, saved.GetFieldValue("BatchSize"));
			Assert.Equal(true, saved.GetFieldValue("Enabled"));
			// An unknown field name gives null instead of throwing.
			Assert.Null(saved.GetFieldValue("NoSuchField"));
		}

		[Fact]
		public void SSOApplication_Validate_RejectsWrongTypesAndValues()
		{
			SSOApplication app = SSOApplication.LoadFromXml(example);
			// Fields[1] is MaxRetries, an Int32, so -3 passes there. Fields[2] is BatchSize, a
			// UInt32, so the same -3 is the value reported.
			app.Fields[1].Value = "-3";
			app.Fields[2].Value = "-3";
			ApplicationException ex = Assert.Throws<ApplicationException>(() => app.Validate());
			Assert.Equal("Field value: -3 not valid for type: System.UInt32", ex.Message);

			app.Fields[2].Value = "3";
			// With BatchSize fixed, Fields[3] (Enabled) now fails on its type instead of its
			// value.
			app.Fields[3].Type = "System.Double";
			ex = Assert.Throws<ApplicationException>(() => app.Validate());
			Assert.StartsWith("Field type: System.Double not valid for SSO. Valid types: String, Int32, UInt32, Boolean", ex.Message);

			// SaveToSSO validates before any value is stored
			app.Fields[3].Type = "System.Boolean";
			app.Fields[3].Value = "maybe";
			Assert.Throws<ApplicationException>(() => app.SaveToSSO());
			// A missing XML file also surfaces as ApplicationException.
			Assert.Throws<ApplicationException>(() => SSOApplication.LoadFromXml(Path.Combine(folder, "missing.xml")));
		}

		[Fact]
		public void SSOApplication_SaveToSSO_AddsTheDummyFieldOnce_AndLoadFromSSO_DropsIt()
		{
			SSOApplication app = SSOApplication.LoadFromXml(example);
			app.SaveToSSO();
			SSOHelper sh = new SSOHelper();
			SSOApplication stored = sh.GetApplication("Orders");
			// 5 fields from the file plus the placeholder, stored first at index 0, gives 6.
			Assert.Equal(6, stored.Fields.Length);
			Assert.Equal("__dummyField_from_SSOConfigTool", stored.Fields[0].Name);

			// Saved again with its dummy field, it keeps just the one
			stored.SaveToSSO();
			Assert.Equal(6, sh.GetApplication("Orders").Fields.Length);

			SSOApplication loaded = SSOApplication.LoadFromSSO("Orders");
			Assert.Equal(new[] { "ServiceUrl", "MaxRetries", "BatchSize", "Enabled", "Password" }, Array.ConvertAll(loaded.Fields, f => f.Name));
			// Dropping the placeholder leaves the other fields and their typed values as they were
			// saved.
			Assert.Equal(-3, loaded.GetFieldValue("MaxRetries"));
		}

		[Fact]
		public void SSOHelper_CreateUpdateListAndDelete()
		{
			SSOHelper sh = new SSOHelper();
			List<Field> fields = new List<Field>();
			fields.Add(new Field("Port", false, "System.Int32", "80"));
			fields.Add(new Field("Key", true, "System.String", "abc"));
			SSOApplication app = new SSOApplication("Billing", "Billing settings", "billing@example.com", fields);
			sh.CreateApplication(app, false);
			// A second create of the same name, with the other flag, must not throw or list
			// Billing twice.
			sh.CreateApplication(app, true);
			Assert.True(sh.ApplicationExists("Billing"));
			Assert.Equal(new List<string> { "Billing" }, sh.GetApplications());

			app.Fields[0].Value = "8080";
			sh.UpdateFieldValues(app);
			SSOApplication stored = sh.GetApplication("Billing");
			// UpdateFieldValues changes values but leaves the description stored at creation.
			Assert.Equal("Billing settings", stored.Description);
			Assert.Equal(8080, stored.GetFieldValue("Port"));
			Assert.True(stored.Fields[1].Masked);

			sh.DeleteApplication("Billing");
			Assert.False(sh.ApplicationExists("Billing"));
			// Deleting an application that is already gone must not throw, while reading it does.
			sh.DeleteApplication("Billing");
			ApplicationException ex = Assert.Throws<ApplicationException>(() => sh.GetApplication("Billing"));
			Assert.StartsWith("SSO error - code: -1073731068", ex.Message);
		}

		[Fact]
		public void GenerateAssembly_FromConsole_ReadsTheValuesKeptInSSO()
		{
			// The child gets this process's store, so the assembly loaded below reads the same
			// data.
			string store = Environment.GetEnvironmentVariable("SSO_STORE");
			string output;
			string assemblyPath = Path.Combine(folder, "Contoso.Orders.dll");
			Run.Console(store, out output, "/SaveToSSO", "/ConfigFilePath=" + example);
			Assert.Equal(0, Run.Console(store, out output, "/GenerateAssembly", "/ConfigFilePath=" + example, "/AssemblyName=" + assemblyPath, "/Namespace=Contoso"));

			// The type is Contoso.Orders: the namespace comes from /Namespace and the class name
			// from the application name.
			Type orders = Assembly.LoadFrom(assemblyPath).GetType("Contoso.Orders");
			Assert.Equal(-3, orders.GetProperty("MaxRetries").GetValue(null));
			Assert.Equal("s3cret", orders.GetProperty("Password").GetValue(null));

			// The values are read when asked for, not when generated
			SSOHelper sh = new SSOHelper();
			SSOApplication app = sh.GetApplication("Orders");
			// In the stored application, index 0 is the placeholder field, so Fields[2] is
			// MaxRetries, not BatchSize.
			app.Fields[2].Value = "12";
			sh.UpdateFieldValues(app);
			Assert.Equal(12, orders.GetProperty("MaxRetries").GetValue(null));
		}
	}
}
