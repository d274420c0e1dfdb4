using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.BizTalk.SSOClient.Interop;

namespace SSOConfig
{
	[Serializable]
	[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.42")]
	[System.ComponentModel.DesignerCategory("code")]
	[XmlRoot(Namespace = "http://SSOConfig/SSOApplication.xsd", IsNullable = false)]
	[XmlType(AnonymousType = true, Namespace = "http://SSOConfig/SSOApplication.xsd")]
	[System.Diagnostics.DebuggerStepThrough]
	public class SSOApplication
	{
		struct FieldName
		{
			public const string Dummy = "__dummyField_from_SSOConfigTool";
		}

		private string nameField;
		private string descriptionField;
		private string contactInfoField;
		private string userGroupField;
		private string adminGroupField;
		private Field[] fieldsField;

		public SSOApplication()
		{
			this.Fields = new Field[] {};
		}

		public SSOApplication(string applicationName, string description, string contactInfo, List<Field> fields)
		{
			this.nameField = applicationName;
			this.descriptionField = description;
			this.contactInfoField = contactInfo;
			this.fieldsField = fields.ToArray();
		}

		public string Name
		{
			get { return this.nameField; }
			set { this.nameField = value; }
		}

		public string Description
		{
			get { return this.descriptionField; }
			set { this.descriptionField = value; }
		}

		public string ContactInfo
		{
			get { return this.contactInfoField; }
			set { this.contactInfoField = value; }
		}

		public string UserGroup
		{
			get { return this.userGroupField; }
			set { this.userGroupField = value; }
		}

		public string AdminGroup
		{
			get { return this.adminGroupField; }
			set { this.adminGroupField = value; }
		}

		[XmlArrayItem("Field", IsNullable = false)]
		public Field[] Fields
		{
			get { return this.fieldsField; }
			set { this.fieldsField = value; }
		}

		public void SaveToXml(string path)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(SSOApplication));
			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				try
				{
					serializer.Serialize(fs, this);
				}
				catch (Exception ex)
				{
					throw new ApplicationException(string.Format("Could not serialize to XML file: {0}", path), ex);
				}
			}
		}

		public static SSOApplication LoadFromXml(string path)
		{
			if (!File.Exists(path))
			{
				throw new ApplicationException(string.Format("Application config file not found: {0}", path));
			}

			SSOApplication app;
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(SSOApplication));
				try
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.DtdProcessing = DtdProcessing.Prohibit;
					settings.XmlResolver = null;
					using (XmlReader reader = XmlReader.Create(fs, settings))
					{
						app = (SSOApplication) serializer.Deserialize(reader);
					}
				}
				catch (Exception ex)
				{
					throw new ApplicationException(string.Format("Could not deserialize from XML file: {0}", path), ex);
				}
			}

			return app;
		}

		public void Validate()
		{
			foreach (Field f in this.Fields)
			{
				f.Validate();
			}
		}

		public void SaveToSSO()
		{
			// Add a dummy field in front unless there already is one
			Dictionary<string, Field> existingFields = new Dictionary<string, Field>(this.Fields.Length);
			foreach (Field f in this.Fields)
			{
				existingFields.Add(f.Name, f);
			}

			List<Field> workingFields = new List<Field>(this.Fields.Length);
			if (!existingFields.ContainsKey(FieldName.Dummy))
			{
				workingFields.Add(new Field(FieldName.Dummy, false, typeof(string).FullName, "Dummy value"));
			}
			workingFields.AddRange(this.Fields);

			this.Fields = workingFields.ToArray();

			SSOHelper sh = new SSOHelper();
			sh.CreateApplication(this, true);
		}

		public object GetFieldValue(string fieldName)
		{
			object retValue = null;

			foreach (Field f in this.fieldsField)
			{
				if (f.Name == fieldName)
				{
					retValue = f.GetValue();
					break;
				}
			}

			return retValue;
		}

		public static SSOApplication LoadFromSSO(string applicationName)
		{
			SSOHelper sh = new SSOHelper();
			SSOApplication app = sh.GetApplication(applicationName);

			// Remove the dummy field if it exists
			List<Field> actualFields = new List<Field>(app.Fields.Length);
			actualFields.AddRange(app.Fields);

			int index = 0;
			bool match = false;
			foreach (Field f in app.Fields)
			{
				if (f.Name == FieldName.Dummy)
				{
					match = true;
					break;
				}
				index++;
			}
			if (match)
			{
				actualFields.RemoveAt(index);
				app.Fields = actualFields.ToArray();
			}

			return app;
		}
	}
}
