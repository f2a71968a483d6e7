using System.Reflection;

namespace Cylarel.Licensing.Mobile
{
	/// <summary>
	///		Supplies the key details from which a license is built.
	/// </summary>
	public interface ILicenseKeyProvider
	{
		string LicenseParameters
		{
			get;
		}

		string LicenseKey
		{
			get;
		}

		string LicenseFileName
		{
			get;
		}

		/// <summary>
		/// These flags are read as the license is built, so they must be valid before construction.
		/// </summary>
		bool BypassExpirationCheck
		{
			get;
		}

		bool UseMachineKeyStore
		{
			get;
		}

		int ServiceIndex
		{
			get;
		}

		bool EmbeddedOnly
		{
			get;
		}

		bool BypassSignatureForEmbedded
		{
			get;
		}

		/// <summary>
		/// Where an embedded license is read from.
		/// </summary>
		Assembly EmbeddedLicenseAssembly
		{
			get;
		}
	}
}
