// Stand-in for Microsoft.BizTalk.SSOClient.Interop, the interop assembly of Enterprise Single Sign-On,
// which needs Windows and an SSO server. It holds only the members that SSOConfig calls and keeps the
// config store's applications, fields and values in one XML file an application, in the folder named by
// the environment variable SSO_STORE (when unset: SSOStore in the system's temp folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.BizTalk.SSOClient.Interop
{
	public interface IPropertyBag
	{
		void Read(string propName, out object ptrVar, int errorLog);
		void Write(string propName, ref object ptrVar);
	}

	public interface ISSOAdmin
	{
		void CreateApplication(string applicationName, string description, string contactInfo, string userGroupName, string adminGroupName, int flags, int numFields);
		void CreateFieldInfo(string applicationName, string label, int flags);
		void UpdateApplication(string applicationName, string description, string contactInfo, string userGroupName, string adminGroupName, int flags, int flagMask);
		void DeleteApplication(string applicationName);
		void GetApplicationInfo(string applicationName, out string description, out string contactInfo, out string userGroupName, out string adminGroupName, out int flags, out int configStoreID);
	}

	public interface ISSOConfigStore
	{
		void SetConfigInfo(string applicationName, string identifier, IPropertyBag propertyBag);
		void GetConfigInfo(string applicationName, string identifier, int flags, IPropertyBag propertyBag);
	}

	public interface ISSOMapper
	{
		void GetApplications(out string[] applicationNames, out string[] descriptions, out string[] contactInfos);
		void GetFieldInfo(string applicationName, out string[] labels, out int[] flags);
	}

	public class SSOAdmin : ISSOAdmin
	{
		public void CreateApplication(string applicationName, string description, string contactInfo, string userGroupName, string adminGroupName, int flags, int numFields)
		{
			if (File.Exists(Store.PathOf(applicationName)))
			{
				throw new COMException(string.Format("The application {0} already exists", applicationName), Store.ApplicationExists);
			}

			int id = Store.LoadAll().Select(a => (int) a.Attribute("ID")).DefaultIfEmpty(0).Max() + 1;
			XElement app = new XElement("Application", new XAttribute("Name", applicationName), new XAttribute("ID", id));
			Store.SetInfo(app, description, contactInfo, userGroupName, adminGroupName, flags);
			Store.Save(app);
		}

		public void CreateFieldInfo(string applicationName, string label, int flags)
		{
			XElement app = Store.Load(applicationName);
			app.Add(new XElement("Field", new XAttribute("Label", label), new XAttribute("Flags", flags)));
			Store.Save(app);
		}

		public void UpdateApplication(string applicationName, string description, string contactInfo, string userGroupName, string adminGroupName, int flags, int flagMask)
		{
			XElement app = Store.Load(applicationName);
			Store.SetInfo(app, description, contactInfo, userGroupName, adminGroupName, ((int) app.Attribute("Flags") & ~flagMask) | (flags & flagMask));
			Store.Save(app);
		}

		public void DeleteApplication(string applicationName)
		{
			Store.Load(applicationName);
			File.Delete(Store.PathOf(applicationName));
		}

		public void GetApplicationInfo(string applicationName, out string description, out string contactInfo, out string userGroupName, out string adminGroupName, out int flags, out int configStoreID)
		{
			XElement app = Store.Load(applicationName);
			description = (string) app.Attribute("Description");
			contactInfo = (string) app.Attribute("ContactInfo");
			userGroupName = (string) app.Attribute("UserGroup");
			adminGroupName = (string) app.Attribute("AdminGroup");
			flags = (int) app.Attribute("Flags");
			configStoreID = (int) app.Attribute("ID");
		}
	}

	public class SSOConfigStore : ISSOConfigStore
	{
		public void SetConfigInfo(string applicationName, string identifier, IPropertyBag propertyBag)
		{
			XElement app = Store.Load(applicationName);
			Store.ValuesOf(app, identifier).Remove();
			foreach (XElement field in app.Elements("Field").ToList())
			{
				string label = (string) field.Attribute("Label");
				object value;
				propertyBag.Read(label, out value, 0);
				// Values are written to the XML file as plain text, unlike Enterprise Single
				// Sign-On, which keeps config store values encrypted.
				app.Add(new XElement("Value", new XAttribute("Identifier", identifier), new XAttribute("Label", label),
					new XAttribute("Type", value.GetType().FullName), Convert.ToString(value, CultureInfo.InvariantCulture)));
			}
			Store.Save(app);
		}

		/// <summary>
		/// The flags argument is ignored here, so every stored value for the identifier is handed
		/// back the same way, whereas Enterprise Single Sign-On uses these flags to choose how the
		/// values are read.
		/// </summary>
		public void GetConfigInfo(string applicationName, string identifier, int flags, IPropertyBag propertyBag)
		{
			foreach (XElement kept in Store.ValuesOf(Store.Load(applicationName), identifier))
			{
				object value = Convert.ChangeType(kept.Value, Type.GetType((string) kept.Attribute("Type")), CultureInfo.InvariantCulture);
				propertyBag.Write((string) kept.Attribute("Label"), ref value);
			}
		}
	}

	public class SSOMapper : ISSOMapper
	{
		public void GetApplications(out string[] applicationNames, out string[] descriptions, out string[] contactInfos)
		{
			List<XElement> apps = Store.LoadAll();
			applicationNames = apps.Select(a => (string) a.Attribute("Name")).ToArray();
			descriptions = apps.Select(a => (string) a.Attribute("Description")).ToArray();
			contactInfos = apps.Select(a => (string) a.Attribute("ContactInfo")).ToArray();
		}

		public void GetFieldInfo(string applicationName, out string[] labels, out int[] flags)
		{
			List<XElement> fields = Store.Load(applicationName).Elements("Field").ToList();
			labels = fields.Select(f => (string) f.Attribute("Label")).ToArray();
			flags = fields.Select(f => (int) f.Attribute("Flags")).ToArray();
		}
	}

	internal static class Store
	{
		public const int ApplicationExists = unchecked((int) 0xC0002A00);
		public const int ApplicationNotExists = unchecked((int) 0xC0002A04);

		private static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("SSO_STORE");
				if (string.IsNullOrEmpty(folder))
				{
					folder = Path.Combine(Path.GetTempPath(), "SSOStore");
				}
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		public static string PathOf(string applicationName)
		{
			return Path.Combine(Folder, Uri.EscapeDataString(applicationName) + ".xml");
		}

		public static XElement Load(string applicationName)
		{
			string path = PathOf(applicationName);
			if (!File.Exists(path))
			{
				throw new COMException(string.Format("The application {0} does not exist", applicationName), ApplicationNotExists);
			}
			return XElement.Load(path);
		}

		public static List<XElement> LoadAll()
		{
			return Directory.GetFiles(Folder, "*.xml").OrderBy(p => p, StringComparer.Ordinal).Select(p => XElement.Load(p)).ToList();
		}

		public static void Save(XElement app)
		{
			app.Save(PathOf((string) app.Attribute("Name")));
		}

		public static void SetInfo(XElement app, string description, string contactInfo, string userGroupName, string adminGroupName, int flags)
		{
			// A null value removes the attribute, and reading a missing attribute gives null back
			app.SetAttributeValue("Description", description);
			app.SetAttributeValue("ContactInfo", contactInfo);
			app.SetAttributeValue("UserGroup", userGroupName);
			app.SetAttributeValue("AdminGroup", adminGroupName);
			app.SetAttributeValue("Flags", flags);
		}

		public static IEnumerable<XElement> ValuesOf(XElement app, string identifier)
		{
			return app.Elements("Value").Where(v => (string) v.Attribute("Identifier") == identifier);
		}
	}
}
