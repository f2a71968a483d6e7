/*
 * Finds the license provider named by the LicenseProviderAttribute on a type, creates it, and asks
 * it for a license; returns null when the type has no such attribute or the attribute names no
 * provider.
 */
using System;

namespace Cylarel.Licensing.Mobile.ComponentModel
{
	/// <summary>
	///		<para>Provides facilities for validating types with licenses.</para>
	/// </summary>
	public sealed class LicenseManager
	{
		public static License Validate(Type aoLicensedType, object aoInstance)
		{
			LicenseProvider loLicenseProvider = null;

			// Passing false ignores attributes inherited from base classes.
			LicenseProviderAttribute loLPA = (LicenseProviderAttribute)Attribute.GetCustomAttribute(
				aoLicensedType,
				typeof(LicenseProviderAttribute),
				false);			

			Type loLPType;
			if(loLPA != null)
			{
				loLPType = loLPA.LicenseProvider;
				if(loLPType != null)
				{
					loLicenseProvider = (LicenseProvider)Activator.CreateInstance(
						loLPType);
				}
			}

			License loLicense = null;
			if(loLicenseProvider != null)
			{
				// With allowExceptions true, a provider such as MobileLicenseProvider throws
				// LicenseException instead of returning null.
				loLicense = loLicenseProvider.GetLicense(
					aoLicensedType,
					aoInstance,
					true);
			}
			return loLicense;
		}
	}
}
