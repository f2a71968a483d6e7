using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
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

	/// <summary>
	/// A simple SNTP client: one request to the host's port 123, answered by the server's reply.
	/// </summary>
	public class NtpClient
	{
		private const int NTP_PORT = 123;
		private const int RECEIVE_TIMEOUT = 2000;
		private const int PACKET_SIZE = 48;
		private const int RECEIVE_TIMESTAMP_OFFSET = 32;

		private string m_sHost;
		private byte[] m_baReply;

		public NtpClient(string asHost)
		{
			m_sHost = asHost;
		}

		/// <summary>
		/// Sends one client request and reads the reply. A reply that is not a server's throws.
		/// </summary>
		public void Connect()
		{
			byte[] baRequest = new byte[PACKET_SIZE];
			// Leap indicator 0, version 3, mode 3 (client).
			baRequest[0] = 0x1B;
			using (UdpClient oClient = new UdpClient())
			{
				oClient.Client.ReceiveTimeout = RECEIVE_TIMEOUT;
				oClient.Connect(m_sHost, NTP_PORT);
				oClient.Send(baRequest, baRequest.Length);
				IPEndPoint oRemote = null;
				m_baReply = oClient.Receive(ref oRemote);
			}
			// The mode is the low three bits of the first byte; NtpMode counts from mode 1.
			int iMode = m_baReply[0] & 0x07;
			NtpMode eMode = ((iMode >= 1) && (iMode <= 5)) ? (NtpMode)(iMode - 1) : NtpMode.Unknown;
			if ((m_baReply.Length < PACKET_SIZE) || (eMode != NtpMode.Server))
			{
				throw new Exception("No NTP server's reply from " + m_sHost + ", mode " + eMode.ToString());
			}
		}

		/// <summary>
		/// The time the server received the request, as local time.
		/// </summary>
		public DateTime ReceiveTimestamp
		{
			get
			{
				// Seconds and fraction of a second since 1900-01-01 UTC, each 32 bits big-endian.
				ulong ulSeconds = 0;
				ulong ulFraction = 0;
				for (int ii = 0; ii < 4; ii++)
				{
					ulSeconds = (ulSeconds << 8) | m_baReply[RECEIVE_TIMESTAMP_OFFSET + ii];
					ulFraction = (ulFraction << 8) | m_baReply[RECEIVE_TIMESTAMP_OFFSET + 4 + ii];
				}
				DateTime dtEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				return dtEpoch.AddSeconds(ulSeconds).AddMilliseconds(ulFraction * 1000.0 / 0x100000000L).ToLocalTime();
			}
		}
	}
	#endregion
}

namespace Cylarel.Licensing.Mobile
{
	using Cylarel.Licensing.Mobile.ComponentModel;

	#region ProcessorArchitecture
	/// <summary>
	/// The processor architecture codes of Windows CE, a WORD in SYSTEM_INFO.
	/// </summary>
	public enum ProcessorArchitecture : ushort
	{
		Intel = 0,
		MIPS = 1,
		SHX = 4,
		ARM = 5,
		Unknown = 0xFFFF
	}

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

	#region WCE
	/// <summary>
	/// The SYSTEM_INFO structure of Windows CE, filled by WCE.GetSystemInfo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SystemInfo
	{
		public ProcArchitecture procArchitecture;
		public uint dwPageSize;
		public IntPtr lpMinimumApplicationAddress;
		public IntPtr lpMaximumApplicationAddress;
		public uint dwActiveProcessorMask;
		public int dwNumberOfProcessors;
		public uint dwProcessorType;
		public uint dwAllocationGranularity;
		public ushort wProcessorLevel;
		public ushort wProcessorRevision;
	}

	/// <summary>
	/// The Windows CE calls the validators make, by P/Invoke into coredll.dll.
	/// </summary>
	public static class WCE
	{
		private const int IOCTL_HAL_GET_DEVICEID = 0x01010054;
		/// <summary>The DEVICE_ID header: dwSize, then offset and length of the preset and platform ids.</summary>
		private const int DEVICE_ID_HEADER_SIZE = 20;

		[DllImport("coredll.dll")]
		public static extern void GetSystemInfo(out SystemInfo aoSystemInfo);

		[DllImport("coredll.dll")]
		private static extern bool KernelIoControl(int aiIoControlCode, IntPtr aoInBuf, int aiInBufSize,
			byte[] abaOutBuf, int aiOutBufSize, ref int aiBytesReturned);

		/// <summary>
		/// Returns the device id, its preset id followed by its platform id, as hex text.
		/// </summary>
		public static string GetDeviceID()
		{
			byte[] baDeviceID = new byte[DEVICE_ID_HEADER_SIZE];
			int iBytesReturned = 0;
			while (true)
			{
				BitConverter.GetBytes(baDeviceID.Length).CopyTo(baDeviceID, 0);
				if (KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, baDeviceID, baDeviceID.Length, ref iBytesReturned))
				{
					break;
				}
				// A buffer too small fails with the size needed in dwSize.
				int iSizeNeeded = BitConverter.ToInt32(baDeviceID, 0);
				if (iSizeNeeded <= baDeviceID.Length)
				{
					throw new Exception("Couldn't get Device ID");
				}
				baDeviceID = new byte[iSizeNeeded];
			}
			StringBuilder sbHex = new StringBuilder();
			for (int iPart = 4; iPart <= 12; iPart += 8)
			{
				int iOffset = BitConverter.ToInt32(baDeviceID, iPart);
				int iLength = BitConverter.ToInt32(baDeviceID, iPart + 4);
				for (int ii = iOffset; ii < iOffset + iLength; ii++)
				{
					sbHex.Append(baDeviceID[ii].ToString("X2"));
				}
			}
			return sbHex.ToString();
		}
	}
	#endregion WCE

	/// <summary>
	/// The ways an unlock key's signature is checked, as License.UnlockKeyMode gives them.
	/// </summary>
	public static class LICENSE_MODE
	{
		/// <summary>An RSA signature, under Signature.</summary>
		public const int ASYMETRIC = 1;
		/// <summary>A symmetric signature, under Signature2.</summary>
		public const int SYMETRIC = 2;
	}
}
