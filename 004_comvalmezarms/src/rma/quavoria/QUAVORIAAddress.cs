using System;

using com.valmeza.rms.lib;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAAddress
	{
		private static String proto="http";
		private String host;
		private String port;

		public QUAVORIAAddress()
		{
			host="0.0.0.0";
			port="0";
		}

		private void SetURL(String url)
		{
			if(url==null)
				throw new ArgumentNullException("url cannot be null");

			String proto=null;
			String host=null;
			String port=null;

			int p=url.IndexOf("://");
			if(p!=-1)
			{
				proto=url.Substring(0,p);
				url=url.Substring(p+3,url.Length-(p+3));
			}

			int p2=url.IndexOf(":");
			if(p2!=-1)
			{
				port=url.Substring(p2+1,url.Length-(p2+1));
				host=url.Substring(0,p2);
			}
			else
			{
				host=url;
			}

			if(proto==null)proto=QUAVORIAAddress.proto;
			if(port==null)port="80";

			if(QUAVORIAAddress.proto!=proto)throw new ArgumentException("Protocol must be: "+QUAVORIAAddress.proto);

			String prevHost=this.host;
			String prevPort=this.port;

			// If a setter fails (here only SetPort can, on non-numeric or out-of-range text), the
			// old values come back so the object is not left half-updated; the replacement
			// exception carries no message.
			try
			{
				SetHost(host);
				SetPort(port);
			}
			catch(Exception)
			{
				this.host=prevHost;
				this.port=prevPort;
				throw new ArgumentException();
			}
		}

		public QUAVORIAAddress(String address)
		{
			if(address==null)
				throw new ArgumentNullException("address cannot be null");

			SetURL(address);
		}

		public QUAVORIAAddress(QUAVORIAAddress quavoriaAddress)
		{
			if(quavoriaAddress==null)
				throw new ArgumentNullException("quavoriaAddress cannot be null");

			host=quavoriaAddress.host;
			port=quavoriaAddress.port;
		}

		public void SetAddress(String url)
		{
			if(url==null)
				throw new ArgumentNullException("url cannot be null");

			SetURL(url);
		}

		public void SetHost(String host)
		{
			if(host==null)
				throw new ArgumentNullException("host cannot be null");

			this.host=host;
		}

		public String GetHost()
		{
			return host;
		}

		public void SetPort(String port)
		{
			if(port==null)
				throw new ArgumentNullException("port cannot be null");

			int intPort=0;

			try
			{
				// Int32.Parse also throws on empty or overflowing text, such as "99999999999", and
				// both are reported as non-numeric.
				intPort=Int32.Parse(port);
			}
			catch(Exception)
			{
				throw new ArgumentException("port must be numerical: "+port);
			}

			if(intPort<0 ||intPort>65535)
				throw new ArgumentOutOfRangeException("port must be in range 0..65535");

			this.port=port;
		}

		public void SetPort(int port)
		{
			if(port<0 ||port>65535)
				throw new ArgumentOutOfRangeException("port must be in range 0..65535");
			
			this.port=System.Convert.ToString(port);
		}

		public String GetPort()
		{
			return port;
		}

		public String GetSocketAddress()
		{
			return "/"+host+":"+port;
		}

		public override String ToString()
		{
			return proto+"://"+host+":"+port;
		}
	}
}
