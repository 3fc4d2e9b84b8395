/*
 * Helpers that build the named pipe binding and endpoint used by the client proxies, and report
 * the running executable's file name.
 */
using System;
using System.Diagnostics;
using System.Net.Security;
using System.ServiceModel;


namespace GarveVik
{
	public class ProxyUtil
	{
		/// <summary>
		/// Used as both the send and the receive timeout: 20 minutes.
		/// </summary>
		static TimeSpan defaultTimeout = new TimeSpan(0, 20, 0);

		public static string GetCallingApp()
		{
			string value = Process.GetCurrentProcess().MainModule.FileName;
			// Keeps the text after the last backslash, so dir\app.exe gives app.exe; a path with
			// no backslash is returned whole.
			int i = value.LastIndexOf('\\');
			if (i >= 0)
				value = value.Substring(i + 1);
			return value;
		}

		public static NetNamedPipeBinding getBinding()
		{
			NetNamedPipeBinding _Binding = new NetNamedPipeBinding()
			{
				Name = "internalNamedPipeBinding",
				MaxBufferPoolSize = 5242880000, //5GB
				MaxBufferSize = 655360000, //640 MB
				MaxConnections = 1000,
				ReceiveTimeout = defaultTimeout,
				SendTimeout = defaultTimeout,
				MaxReceivedMessageSize = 655360000////640 MB

			};
			// Overrides the 1000 set in the initializer above.
			_Binding.MaxConnections = 20000;
			_Binding.Security.Mode = NetNamedPipeSecurityMode.None;

			_Binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
			_Binding.ReaderQuotas.MaxArrayLength = 655360000;
			_Binding.ReaderQuotas.MaxBytesPerRead = 655360000;

			return _Binding;
		}

		public static EndpointAddress getEndPointAddress(string address)
		{
			return new EndpointAddress(address);
		}

	}
}
