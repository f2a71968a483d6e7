using System;

namespace Cylarel.Licensing.Mobile.ComponentModel
{
	/// <summary>
	/// Base class from which an object can inherit to validate the license of a specific component.
	/// </summary>
	/// <remarks>
	/// Inherit from this class indicating which type of license you want to validate.  Assign the LicenseProviderAttribute
	/// to the component you want validated indicating the its license provider.
	/// </remarks>
	public abstract class LicenseProvider  
	{
		///<summary>
		/// Retrieves a license for the requested type.
		/// </summary>
		/// <param name="type">The type of license to retrieve.</param>
		/// <param name="instance">An object for which the License is required.</param>
		/// <param name="allowExceptions">
		/// True if a LicenseException should be thrown when a license cannot be granted; 
		/// otherwise false.
		/// </param>
		/// <returns> A valid instance of a License object.</returns>
		public abstract License GetLicense(Type type, object instance, bool allowExceptions);

		///<summary>
		/// Initializes a new instance of the LicenseProvider class.
		///</summary>
		public LicenseProvider() {}
	}
}
