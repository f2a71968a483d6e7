using System;
using System.ComponentModel;

namespace Cylarel.Licensing.Mobile
{
	using Cylarel.Licensing.Mobile.ComponentModel;
	/// <summary>
	///		<para>LicenseProvider extension mobile functionality</para>
	/// </summary>
	public class MobileLicenseProvider : LicenseProvider
	{
		public MobileLicenseProvider() : base()
		{
		}

		/// <summary>
		/// Get a <see cref="License"/> for the specified type from this provider
		/// </summary>
		/// <param name="type">type Type of object</param>
		/// <param name="instance">
		/// An object of the specified type. This can be a null reference
		/// if no instance is currently in use.
		/// </param>
		/// <returns>
		/// A <see cref="License"/> for the specified type or null if licensing is not supported.
		/// </returns>
		/// <exception cref="LicenseException">A valid license cannot be granted.</exception>
		public override License GetLicense(
			Type type,
			object instance,
			bool allowExceptions)
		{				
			// Stays null when the instance is null or does not implement ILicenseKeyProvider, so a
			// type with no key provider is treated as having an invalid license.
			License loLicense = null;
			if(instance != null
				&& instance is ILicenseKeyProvider)
			{
				try
				{
					loLicense = new License(type, (ILicenseKeyProvider)instance);
				}
				catch(Exception ex)
				{
					// With exceptions allowed, the construction failure is rethrown as a
					// LicenseException that carries only its message; otherwise it falls through
					// as a null license.
					if (allowExceptions)
					{
						throw new LicenseException(type, instance, ex.Message);
					}
					loLicense = null;
				}
			}

			if (loLicense == null)
			{
				// A null license only throws when the caller asks for exceptions; otherwise null
				// is returned to mean no valid license.
				if (allowExceptions)
				{
					throw new LicenseException(type, instance, "Your license is invalid");
				}
			}

			return loLicense;
		}
	}
}
