/*
 * Holds connection settings as plain get/set properties with no validation. It also builds a
 * NetworkCredential from a user name that may carry a domain.
 */
using System;
using System.Net;

namespace Telrevex.ConnectionSettings{

	public class ConnectionSettingsBean{
		private CONNECTION_TYPE type;
		private string hostAddress; 
		private int hostPort;
		private bool needsAuthentication;
		private string user;
		private string password;
		private bool storecredentials;


		public ConnectionSettingsBean(){
		}

		public bool StoreCredentials{
			get{
				return storecredentials;
			}
			set{
				storecredentials = value;
			}
		}

		public CONNECTION_TYPE ConnectionType{
	        get {
		        return type;
	        }
	        set {
		        type = value;
	        }
		}

		public string HostAddress{
     	   get {
	    	   return hostAddress;
	       }
	       set {
	    	   hostAddress = value;
	       }
		}

		public int HostPort{
		   get {
			   return hostPort;
		   }
		   set {
			   hostPort = value;
		   }  
		}

		public bool NeedsAuthentication{
	        get {
		        return needsAuthentication;
	        }
	        set {
		        needsAuthentication = value;
	        }
		}

		public string User{
	        get {
		        return user;
	        }
	        set {
		        user = value;
	        }
		}

		public string Password{
	        get {
		        return password;
	        }
	        set {
		        password = value;
	        }
		}

		public NetworkCredential NetworkCredential(string userName, string password){

            string domain;
			int backslashIndex = userName.IndexOf("\\");
			int atIndex = userName.IndexOf("@");
			// The index must be above 0, so a leading "\" or "@" leaves the name whole with no
			// domain. The backslash is checked first, so in "a\b@c" the domain is "a".
			if(backslashIndex > 0){
				domain = userName.Substring(0, backslashIndex);
				userName = userName.Substring(backslashIndex + 1);
				return new NetworkCredential(userName,password,domain);
			}
			else if(atIndex > 0){
				domain = userName.Substring(atIndex + 1);
				userName = userName.Substring(0, atIndex);
				return new NetworkCredential(userName,password,domain);
			}
			else{
				return new NetworkCredential(userName,password);				
			}
        }
    }
}
