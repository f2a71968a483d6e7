using System.Reflection;
using System.Resources;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Cylarel.Licensing
{
	#region NTP
	/// <summary>
	/// Mode values are fixed numbers, so reordering the members would change how packet modes are
	/// read.
	/// </summary>
	public enum NtpMode
	{
		// modes of NTP packets
		SymmetricActive = 0,
		SymmetricPassive = 1,
		Client = 2,
		Server = 3,
		Broadcast = 4,
		Unknown = 5
	}
	#endregion
}

namespace Cylarel.Licensing.Mobile
{
	using Cylarel.Licensing.Mobile.ComponentModel;

	#region ProcessorArchitecture
	// The ProcArchitecture structure is used to hold the
	// processor architecture code and reserved bytes.
	[StructLayout(LayoutKind.Sequential)]
	public struct ProcArchitecture 
	{
		/// <summary>
		/// Sequential layout keeps the architecture code first, followed by the reserved field.
		/// </summary>
		public ProcessorArchitecture   wProcessorArchitecture;
		public ushort   wReserved;
	}
	#endregion ProcessorArchitecture
}
