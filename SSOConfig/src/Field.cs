using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace SSOConfig
{
	[Serializable]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Diagnostics.DebuggerStepThrough]
	[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.42")]
	[XmlType(AnonymousType = true, Namespace = "http://SSOConfig/SSOApplication.xsd")]
	public class Field
	{
		private string valueField;
		private string nameField;
		private bool maskedField;
		private string typeField;

		private static List<Type> validFieldTypes;
		public static List<Type> ValidFieldTypes
		{
			get
			{
				if (validFieldTypes == null)
				{
					validFieldTypes = new List<Type>();

					// SSO supports only 4 types
					validFieldTypes.Add(typeof(string));
					validFieldTypes.Add(typeof(int));
					validFieldTypes.Add(typeof(uint));
					validFieldTypes.Add(typeof(bool));
				}
				return validFieldTypes;
			}
		}

		private static string validFieldTypeNames;
		public static string ValidFieldTypeNames
		{
			get
			{
				if (validFieldTypeNames == null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (Type t in ValidFieldTypes)
					{
						sb.AppendFormat("{0}, ", t.Name);
					}
					validFieldTypeNames = sb.ToString().TrimEnd(", ".ToCharArray());
				}
				return validFieldTypeNames;
			}
		}

		public object ValueObject
		{
			get { return Convert.ChangeType(this.Value, System.Type.GetType(this.Type)); }
			set { this.Value = value.ToString(); }
		}

		public string Value
		{
			get { return this.valueField; }
			set { this.valueField = value; }
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return this.nameField; }
			set { this.nameField = value; }
		}

		[XmlAttribute("masked")]
		public bool Masked
		{
			get { return this.maskedField; }
			set { this.maskedField = value; }
		}

		[XmlAttribute("type")]
		public string Type
		{
			get { return this.typeField; }
			set { this.typeField = value; }
		}

		public Field()
		{
		}

		public Field(string name, bool masked, string type, string value)
		{
			this.nameField = name;
			this.maskedField = masked;
			this.typeField = type;
			this.valueField = value;
		}

		public object GetValue()
		{
			return Convert.ChangeType(this.Value, System.Type.GetType(this.Type));
		}

		public void Validate()
		{
			// Make sure that the field is a supported SSO type, and that it 
			// is possible to convert it to the correct type

			Type t = System.Type.GetType(this.Type);
			if (!ValidFieldTypes.Contains(t))
			{
				throw new ApplicationException(string.Format("Field type: {0} not valid for SSO. Valid types: {1}", this.Type, ValidFieldTypeNames));
			}

			try
			{
				Convert.ChangeType(this.Value, t);
			}
			catch (Exception ex)
			{
				throw new ApplicationException(string.Format("Field value: {0} not valid for type: {1}", this.Value, this.Type), ex);
			}
		}
	}
}
