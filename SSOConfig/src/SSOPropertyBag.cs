/*
 * Keeps SSO configuration values in a name-keyed dictionary and exposes it through IPropertyBag so
 * the SSO config store can read and write them, while SSOHelper uses SetValue, GetValue and Keys.
 */
using System;
using System.Collections.Generic;

using Microsoft.BizTalk.SSOClient.Interop;

namespace SSOConfig
{
	internal class SSOPropertyBag : IPropertyBag
	{
		private Dictionary<string, object> _propertyBag;
		private Dictionary<string, object> PropertyBag
		{
			get
			{
				if (_propertyBag == null)
				{
					_propertyBag = new Dictionary<string,object>();
				}
				return _propertyBag;
			}
		}

		#region IPropertyBag Members

		public void Write(string propName, ref object ptrVar)
		{
			// Add throws if the same property is written twice, unlike SetValue, which overwrites.
			PropertyBag.Add(propName, ptrVar);
		}

		public void Read(string propName, out object ptrVar, int errorLog)
		{
			// An unknown name throws KeyNotFoundException; errorLog is not used.
			ptrVar = PropertyBag[propName];
		}

		#endregion

		public object GetValue(string key)
		{
			return PropertyBag[key];
		}

		public void SetValue(string key, object value)
		{
			PropertyBag[key] = value;
		}

		public List<string> Keys
		{
			get
			{
				// Returns a copy, so callers can keep the list while the bag changes.
				List<string> keys = new List<string>(PropertyBag.Count);
				foreach (string k in PropertyBag.Keys)
				{
					keys.Add(k);
				}
				return keys;
			}
		}
	}
}
