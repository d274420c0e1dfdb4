/*
 * Wraps the SSO interop admin, config-store and mapper objects to create, read, list and delete
 * SSO applications described by SSOApplication and Field. CreateApplication deletes any
 * application of the same name, recreates it, registers one field per Field with a masked or plain
 * flag, finishes the setup and can then write values through UpdateFieldValues. GetApplication
 * reads the application info, then GetFieldValues merges the stored values from the config store
 * with the mask flags from the mapper. COM failures pass through HandleCOMException, which wraps
 * them in ApplicationException unless the code is the one the caller chose to ignore.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.BizTalk.SSOClient.Interop;

using System.Collections.Generic;

namespace SSOConfig
{
	public class SSOHelper
	{
		/// <summary>
		/// Codes compared with COMException.ErrorCode; only ApplicationNotExists is ever passed as
		/// an ignorable code.
		/// </summary>
		struct SSOErrorCode
		{
			public const int ApplicationExists = unchecked((int) 0xC0002A00);
			public const int ApplicationNotExists = unchecked((int) 0xC0002A04);
		}

		private ISSOAdmin _admin;
		/// <summary>
		/// Each COM object is created on first use and reused by every later call on the same
		/// helper instance.
		/// </summary>
		private ISSOAdmin Admin
		{
			get
			{
				if (_admin == null)
				{
					_admin = new SSOAdmin();
				}
				return _admin;
			}
		}

		private ISSOConfigStore _configStore;
		private ISSOConfigStore ConfigStore
		{
			get
			{
				if (_configStore == null)
				{
					_configStore = new SSOConfigStore();
				}
				return _configStore;
			}
		}

		private ISSOMapper _mapper;
		private ISSOMapper Mapper
		{
			get
			{
				if (_mapper == null)
				{
					_mapper = new SSOMapper();
				}
				return _mapper;
			}
		}

		public void CreateApplication(SSOApplication app, bool setFieldValues)
		{
			// First delete any existing SSO application
			try
			{
				// Deleting first lets the create below replace an application of the same name; a
				// missing application is ignored, any other COM error is thrown.
				Admin.DeleteApplication(app.Name);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, SSOErrorCode.ApplicationNotExists);
			}

			// Create the SSO app
			int flags = 0;
			flags |= 0x00100000;
			flags |= 0x00000004;
			flags |= 0x00040000;

			try
			{
				// The last argument is the field count, which has to match the CreateFieldInfo
				// calls below; both come from app.Fields.
				Admin.CreateApplication(app.Name, app.Description, app.ContactInfo, app.UserGroup, app.AdminGroup, flags, app.Fields.Length);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, 0);
			}

			// Create fields
			int notMasked = 0;
			int masked = 0x10000000;
			int fieldFlags;

			try
			{
				foreach (Field f in app.Fields)
				{
					// The 0x10000000 bit set here is the one GetFieldValues tests to restore
					// Masked when reading back.
					fieldFlags = f.Masked ? masked : notMasked;
					Admin.CreateFieldInfo(app.Name, f.Name, fieldFlags);
				}
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, 0);
			}

			// Finish config
			Admin.UpdateApplication(app.Name, app.Description, app.ContactInfo, app.UserGroup, app.AdminGroup, 2, 2);

			// Set the field values
			if (setFieldValues)
			{
				// Values are written only after the fields exist in the application.
				UpdateFieldValues(app);
			}
		}

		/// <summary>
		/// Validation runs before anything is written, so an unsupported type or unconvertible
		/// value throws before the config store is touched.
		/// </summary>
		public void UpdateFieldValues(SSOApplication app)
		{
			// Validate that all field values can be converted into 
			// the supported SSO type!
			app.Validate();

			SSOPropertyBag pb = new SSOPropertyBag();
			foreach (Field f in app.Fields)
			{
				// ValueObject converts the string Value to the type named in Field.Type, e.g. Type
				// "System.Int32" with Value "42" stores the int 42.
				pb.SetValue(f.Name, f.ValueObject);
			}

			try
			{
				// The application name is passed twice; GetFieldValues reads with the same pair.
				ConfigStore.SetConfigInfo(app.Name, app.Name, pb);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, 0);
			}
		}

		public SSOApplication GetApplication(string applicationName)
		{
			SSOApplication app = new SSOApplication();
			app.Name = applicationName;

			string description = null;
			string contactInfo = null;
			string adminGroupName = null;
			string userGroupName = null;
			try
			{
				int flags; int configStoreID;
				Admin.GetApplicationInfo(applicationName, out description, out contactInfo, out userGroupName, out adminGroupName, out flags, out configStoreID);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, 0);
			}

			app.Description = description;
			app.ContactInfo = contactInfo;
			app.UserGroup = userGroupName;
			app.AdminGroup = adminGroupName;

			// Description, groups and fields are copied from SSO; Name stays the requested name.
			app.Fields = GetFieldValues(applicationName).ToArray();

			return app;
		}

		public bool ApplicationExists(string applicationName)
		{
			List<string> existingApplications = GetApplications();
			// Exact, case-sensitive match against the names returned by the mapper.
			return existingApplications.Contains(applicationName);
		}

		public List<string> GetApplications()
		{
			string[] applicationNames = null;
			string[] description;
			string[] contactInfo;
			try
			{
				Mapper.GetApplications(out applicationNames, out description, out contactInfo);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, 0);
			}

			List<string> apps = new List<string>(applicationNames.Length);
			apps.AddRange(applicationNames);

			return apps;
		}

		public void DeleteApplication(string applicationName)
		{
			try
			{
				Admin.DeleteApplication(applicationName);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, SSOErrorCode.ApplicationNotExists);
			}
		}

		private List<Field> GetFieldValues(string applicationName)
		{
			// First, get the actual values of the fields
			SSOPropertyBag pb = new SSOPropertyBag();

			int getInfoFlags = 4;
			try
			{
				ConfigStore.GetConfigInfo(applicationName, applicationName, getInfoFlags, pb);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, 0);
			}

			// Then, find out what's masked (we get an array of field names (which are in the same order as the the int array of flags)
			string[] fieldNames = null;
			int[] flags = null;
			try
			{
				Mapper.GetFieldInfo(applicationName, out fieldNames, out flags);
			}
			catch (COMException COMEx)
			{
				HandleCOMException(COMEx, 0);
			}

			// fieldNames and flags are parallel arrays: if flags[i] is 0x10000002, the masked bit
			// is set, so fieldNames[i] is added.
			List<string> maskedFieldNames = new List<string>(fieldNames.Length);
			for (int i = 0; i < fieldNames.Length; i++)
			{
				if ((flags[i] & 0x10000000) == 0x10000000)
				{
					maskedFieldNames.Add(fieldNames[i]);
				}
			}

			// Finally assemble the resulting list from the infos we got above
			List<Field> fields = new List<Field>();
			Field f = null;
			// Fields follow the property bag's key order; Type is the runtime type's full name,
			// such as "System.String", which Field later resolves with System.Type.GetType.
			foreach (string key in pb.Keys)
			{
				f = new Field();
				f.Name = key;
				f.ValueObject = pb.GetValue(f.Name);
				f.Type = pb.GetValue(f.Name).GetType().FullName;
				f.Masked = maskedFieldNames.Contains(f.Name);
				fields.Add(f);
			}

			return fields;
		}

		private void HandleCOMException(COMException comEx, int ignoreErrorCode)
		{
			// With an ignore code of 0, any COM error with a non-zero code is rethrown.
			if (comEx.ErrorCode != ignoreErrorCode)
			{
				throw new ApplicationException(string.Format("SSO error - code: {0}, message: {1}", comEx.ErrorCode, comEx.Message), comEx);
			}
		}
	}
}
