using System;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAAddress
	{
		/// <summary>
		/// The only protocol SetURL accepts and the one ToString always writes; a local variable in
		/// SetURL shadows it, which is why the qualified name is used there.
		/// </summary>
		private static string proto="http";

		private string host;
		private string port;

		public QUAVORIAAddress()
		{
			host="0.0.0.0";
			port="0";
		}

		private void SetURL(string url)
		{
			if(url == null)
			{
				throw new ArgumentNullException("url cannot be null");
			}
			
			string proto=null;
			string host=null;
			string port=null;
			
			int index=url.IndexOf("://");
			
			if(index != -1)
			{
				proto=url.Substring(0,index);
				url=url.Substring(index+3,(url.Length)-(index+3));
			}
			
			// Any remaining colon separates host from port, so "box:8080" gives host "box" and
			// port "8080"; without a colon the whole text is the host.
			index=url.IndexOf(":");
			
			if(index != -1)
			{
				port=url.Substring(index+1,(url.Length)-(index+1));
				host=url.Substring(0,index);
			}
			else
			{
				host=url;
			}
			
			if(proto == null) proto=QUAVORIAAddress.proto;
			if(port == null) port="80";
			
			// Any other scheme, such as "https", is rejected before the fields are touched.
			if(QUAVORIAAddress.proto != proto)
			{
				throw new ArgumentException("Protocol must be: "+QUAVORIAAddress.proto);
			}
			
			// Saves the current values so that a port failing validation after SetHost has already
			// succeeded does not leave a new host paired with the old port.
			string oldhost=this.host;
			string oldport=this.port;
			
			try
			{
				SetHost(host);
				SetPort(port);
			}
			catch (Exception)
			{
				this.host=oldhost;
				this.port=oldport;
				throw new ArgumentException();
			}
		}

		public QUAVORIAAddress(string address)
		{
			if(address == null)
			{
				throw new ArgumentNullException("address cannot be null");
			}
			
			SetURL(address);
		}
		
		public QUAVORIAAddress(QUAVORIAAddress quavoriaAddress)
		{
			if(quavoriaAddress == null)
			{
				throw new ArgumentNullException("quavoriaAddress cannot be null");
			}

			
			this.host=quavoriaAddress.host;
			this.port=quavoriaAddress.port;
		}

		public void SetAddress(string url)
		{
			if(url == null)
			{
				throw new ArgumentNullException("url cannot be null");
			}

			SetURL(url);
		}
		
		public void SetHost(string host)
		{
			if(host == null)
			{
				throw new ArgumentNullException("host cannot be null");
			}


			this.host=host;
		}
		
		public string GetHost()
		{
			return host;
		}
		
		public void SetPort(string port)
		{
			if(port == null)
			{
				throw new ArgumentNullException("port cannot be null");
			}


			int portValue=0;
			
			try
			{
				// int.Parse rejects empty or non-numeric text; the original string, not the parsed
				// number, is what gets stored.
				portValue=int.Parse(port);
			}
			catch (Exception)
			{
				throw new ArgumentException("port must be numerical: "+port);
			}
			
			if(portValue<0 || portValue>65535)
			{
				throw new ArgumentOutOfRangeException("port must be in range 0..65535");
			}
			
			this.port=port;
		}
		
		/// <summary>
		/// Applies the same range check as the string overload and stores the decimal text, so
		/// Equals can compare it with ports set as strings.
		/// </summary>
		public void SetPort(int port)
		{
			if(port<0 || port>65535)
			{
				throw new ArgumentOutOfRangeException("port must be in range 0..65535");
			}
			
			this.port=Convert.ToString(port);
		}
		
		public string GetPort()
		{
			return port;
		}
		
		/// <summary>
		/// Formats as "/host:port", with no protocol part.
		/// </summary>
		public string GetSocketAddress()
		{
			return "/"+host+":"+port;
		}
		
		public override string ToString()
		{
			return proto+"://"+host+":"+port;
		}
		
		/// <summary>
		/// Compares only host and port; the protocol is the same static value for every instance.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool equals=false;
			
			if(obj is QUAVORIAAddress)
			{
				QUAVORIAAddress address=(QUAVORIAAddress) obj;
				
				equals=this.host == address.host && this.port == address.port;
			}
			
			return equals;
		}

        /// <summary>
        /// Hashes the ToString text, which is built from the same host and port that Equals
        /// compares, so equal addresses hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
	}
}
