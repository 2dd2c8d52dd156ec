using System;
namespace com.valmeza.rms.rma.quavoria
{
	/// <summary>
	/// QUAVORIAAddress simply addresses a remote receiver
	/// Setters also performs error checks
	/// </summary>
	public class QUAVORIAAddress
	{
		/// <summary>
		/// Stored as given; it is not checked to be an IP, so a host name is accepted.
		/// </summary>
		private string host; // Textual IP
		/// <summary>
		/// Stored as the validated text, so "080" is kept as is and not normalized.
		/// </summary>
		private string port; // 0-2^16

		// Protocol no setter
		private static string proto = "http";

		public QUAVORIAAddress()
		{
			host = "0.0.0.0";
			port = "0";
		}
		// End public constructor

		private void SetURL(String url)
		{
			// Okay ?
			if (url == null)
				throw new ArgumentNullException("url cannot be null");

			// http://127.0.0.1:1987/
			// host[:port]
			String proto = null;
			String host = null;
			String port = null;

			// if we have proto
			int i = url.IndexOf("://");
			if (i != -1)
			{
				proto = url.Substring(0, i);
				url = url.Substring(i + 3, url.Length - (i + 3));
			}

			// A path after host and port, as the slash in the example above, is not part of the address
			i = url.IndexOf("/");
			if (i != -1)
				url = url.Substring(0, i);

			// if we have a port
			i = url.IndexOf(":");
			// The first colon splits host and port, so a bare IPv6 literal would be split wrongly.
			if (i != -1)
			{
				port = url.Substring(i + 1, url.Length - (i + 1));
				host = url.Substring(0, i);
			}
			else
			{
				host = url;
			}

			if (proto == null)
				proto = QUAVORIAAddress.proto;
			if (port == null)
				port = "80";

			// Only the http scheme is accepted; the comparison is by value and case-sensitive.
			if (QUAVORIAAddress.proto != proto)
				throw new ArgumentException("Protocol must be: " + QUAVORIAAddress.proto);

			// Try to set host and port as indepdent setters do the verification
			String orgHosts = this.host;
			String orgPorts = this.port;
			try
			{
				SetHost(host);
				SetPort(port);
			}
			catch (Exception exception)
			{
				this.host = orgHosts;
				this.port = orgPorts;
				throw new ArgumentException();
			}
		}
		// End setURL

		public QUAVORIAAddress(String address)
		{
			if (address == null)
				throw new ArgumentNullException("address cannot be null");

			SetURL(address);
		}
		// End public constructor

		public QUAVORIAAddress(QUAVORIAAddress quavoriaAddress)
		{
			if (quavoriaAddress == null)
				throw new ArgumentNullException("quavoriaAddress cannot be null");

			host = quavoriaAddress.host;
			port = quavoriaAddress.port;
		}
		// End public constructor

		/// <summary>
		/// Set an URL as host:port
		/// </summary>
		/// <param name="url">host:port</param>
		public void SetAddress(String url)
		{
			if (url == null)
				throw new ArgumentNullException("url cannot be null");

			SetURL(url);
		}
		// End setURL

		public void SetHost(String host)
		{
			if (host == null)
				throw new ArgumentNullException("host cannot be null");

			this.host = host;
		}
		// End setHost

		public String GetHost()
		{
			return host;
		}
		// End public getHost

		public void SetPort(String port)
		{
			if (port == null)
				throw new ArgumentNullException("port cannot be null");

			int i = 0;

			try
			{
				i = Int32.Parse(port);
			}
			catch (Exception exception)
			{
				throw new ArgumentException("port must be numerical: " + port);
			}

			// The same bound applies in both SetPort overloads.
			if (i < 0 || i > 65535)
				throw new ArgumentOutOfRangeException("port must be in range 0..65535");


			this.port = port;
		}
		// End public setPort

		public void SetPort(int port)
		{
			if (port < 0 || port > 65535)
				throw new ArgumentOutOfRangeException("port must be in range 0..65535");

			this.port = Convert.ToString(port);
		}
		// End public setPort

		public String GetPort()
		{
			return port;
		}
		// End public getPort

		public String GetSocketAddress()
		{
			return "/" + host + ":" + port;
		}
		// End public socketAddress

		public override string ToString()
		{
			// Also serves as the key for the per-host security table, so its format must stay in
			// step with the lookups there.
			return proto + "://" + host + ":" + port;
		}
	}
}
