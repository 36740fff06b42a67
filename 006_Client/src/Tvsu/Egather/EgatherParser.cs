/*
 * Loads an XML report once in the constructor and answers queries about its SECTION, TABLE and ROW
 * elements, each picked by its ID attribute. The typed helpers (GetAsc, GetStr, GetHex, GetDec and
 * their plural forms) pass a fixed element name to GetSingleValue or GetMultipleValues. Those
 * check the arguments, build an XPath path and read the matching text. GetRowValues instead
 * returns one slot per ROW, so separate columns of one table stay aligned by index. The properties
 * wrap these lookups for system, BIOS, disk, driver and device data, and most of them log a
 * failure and return null instead of throwing. DriverInfo joins four aligned driver columns into
 * DriverInformation objects.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

using Tvsu.Util.Log;
using Telrevex.Util.Log;
using System.Text;

namespace Tvsu.Egather
{
	public class EgatherParser
	{
		private TvsuLogger tvsuLogger = TvsuLogger.Instance;
		/// <summary>
		/// These four element names are used as the last step of every query, and validateArguments
		/// rejects any other type string.
		/// </summary>
		const string ASC= "ASC";
		const string HEX = "HEX";
		const string DEC = "DEC";
		const string STR = "STR";
        /// <summary>
        /// The constructor fills this once and every later query reads it. Each query makes its own
        /// navigator, so queries don't share a position in the document.
        /// </summary>
        private XPathDocument document;

        /// <summary>
        /// egatherFileOutput goes straight to XmlReader.Create as a path or URI. The whole tree is
        /// loaded before the reader is disposed, so a missing or malformed file throws here rather
        /// than from the properties.
        /// </summary>
        public EgatherParser(string egatherFileOutput)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTD declarations are skipped, and with no resolver no external resource is fetched
			// while loading.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(egatherFileOutput, settings))
			{
				document = new XPathDocument(reader);
			}
		}

        public string SystemVendor 
		{
			get { 		    
				string retVal = null;
				 
				try
				{
                    // This reads the ASC element with ID "System Vendor" under the ROW whose ID is
                    // empty in the "System Summary" table. Unlike the other properties, a failure
                    // is printed to the console instead of logged, and null is returned either
                    // way.
                    retVal = GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Vendor");					
				}
				catch (Exception e)
				{
   					Console.WriteLine("Exception: {0}", e.ToString());					
				}

				return retVal; 
			}				
		}  

        public string MTM 
		{
			get 
			{
				try
				{
                    return GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Model");
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
                    return null;
				}
			}
		}

        public string OS
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "OS");
                }
                catch (Exception e)
                {
                    tvsuLogger.Logger.Log(Level.Severe, "Exception gathering OS value.", e);
                    return null;
                }                
            }
        }

        public string OSName
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "Name");
                }
                catch (Exception e)
                {
                    tvsuLogger.Logger.Log(Level.Severe, "Exception gathering OSName value.", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Null (no matching element) and "" both become "default", while an exception gives "".
        /// Callers can tell the two cases apart, and this property never returns null.
        /// </summary>
        public string OSServiceLevel
        {
            get
            {
                string retVal = null;

                try
                {
                    retVal = GetAsc("SYSTEM SUMMARY", "Operating System", "", "Service Level");
                    if (retVal == "" || retVal == null)
                    {
                        retVal = "default";                        
                    }
                }
                catch (Exception e)
                {
                    tvsuLogger.Logger.Log(Level.Severe, "Exception gathering OSServiceLevel value.", e);
                    retVal = "";
                }
                return retVal;
            }
        }

        public string Bios 
		{
			get 
			{
				string retVal=null;
				try
				{
                    retVal = GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Version");
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				return retVal;
			}
		}

        public string BiosDate 
		{
			get 
			{
				string retVal=null;
				try
				{
                    retVal = GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Release Date");
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				return retVal;
			}
		}

        public string EmbeddedControllerVersion 
		{
			get 
			{
				string retVal=null;
				try
				{
                    // This reads an STR element from the row with ID "EC". The other single values
                    // here read the row whose ID is empty.
                    retVal = GetStr("Firmware Information", "Firmware Information", "EC", "Version");
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				return retVal;
			}
		}

        /// <summary>
        /// This returns one entry for each row of the table that has a Product Code element. Rows
        /// without one are skipped rather than padded, so the indices don't match rows.
        /// </summary>
        public string[] AddRemoveProgramsProductCodes 
		{
			get 
			{
				string[] retVal= null;
				try
				{
                    retVal = GetStrs("Installed Software", "Software shown by Add/Remove Programs", "Product Code");
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				return retVal;
			}
		}
		
        public string[] DriverTimeStamps 
		{
			get 
			{
				string[] retVal= null;
				try
				{
                    // GetRowValues keeps an entry for every Device Drivers row, so index i here is
                    // the same row as index i in the name, version and path arrays.
                    retVal = GetRowValues("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Timestamp", STR);
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				return retVal;
			}
		}
		
        /// <summary>
        /// This and the next two private column readers read the same table as DriverTimeStamps and
        /// feed DriverInfo.
        /// </summary>
        private string[] DriverServiceNames 
		{
			get 
			{
				string[] result = null;
				
				try
				{
                    result = GetRowValues("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Service", STR);
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				
				return result;
			}
		}
		
        private string[] DriverServiceVersions 
		{
			get 
			{
				string[] result = null;
				
				try
				{
                    result = GetRowValues("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Version", STR);
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				
				return result;
			}
		}
		
		private string[] DriverPaths 
		{
			get 
			{
				string[] result = null;
				
				try
				{
                    result = GetRowValues("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Path", STR);
				}
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				
				return result;
			}
		}
		
		public DriverInformation[] DriverInfo 
		{
			get 
			{
				// All four arrays come from GetRowValues over the same ROW list, so names[i],
				// versions[i], paths[i] and timestamps[i] describe one row. A column the row lacks
				// arrives as "". The result has one DriverInformation for each row of the names
				// array.
				string[] names = DriverServiceNames;
				string[] versions = DriverServiceVersions;
				string[] paths = DriverPaths;
                string[] timestamps = DriverTimeStamps;
				
				DriverInformation[] driverInfos = new DriverInformation[names.Length];
				
				for (int i = 0; i < driverInfos.Length; i++)
				{
					driverInfos[i] = new DriverInformation();
					driverInfos[i].ServiceName = names[i];
					driverInfos[i].ServiceVersion = versions[i];
					driverInfos[i].DriverPath = paths[i];
                    driverInfos[i].ServiceDate = timestamps[i];
				}
				
				return driverInfos;
			}
		}
		
        public string[] HDDFirmware 
		{
			get 
			{
				string[] retVal=null;
				try
				{
                    // This gets one entry for each IDE SMART Devices row that has a Firmware
                    // element. HDDModel reads the same table, and the two arrays line up by index
                    // only when every row has both elements.
                    retVal = GetAscs("IDE DEVICE INFORMATION", "IDE SMART Devices", "Firmware");
				} 
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				return retVal;
			}
		}

        public string[] HDDModel 
		{
			get 
			{
				string[] retVal=null;
				try
				{
                    retVal = GetAscs("IDE DEVICE INFORMATION", "IDE SMART Devices", "Model");
				} 
				catch (Exception e)
				{
					this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
				}
				return retVal;
			}
		}

        public string[] PnPIDs
        {
            get
            {
                string[] retVal = null;
                ArrayList retList = new ArrayList();

                try
                {
                    // Hardware IDs are collected before compatible IDs, and each value is split on
                    // commas. For example, "A,B" then "C" give A, B, C. Duplicates are kept and
                    // the pieces are not trimmed.
                    retVal = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "HardwareID");
                    foreach (string val in retVal)
                    {
                        string[] ids = val.Split(',');
                        foreach (string v in ids)
                        {
                            retList.Add(v);
                        }
                    }

                    retVal = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "CompatibleIDs");
                    foreach (string val in retVal)
                    {
                        string[] ids = val.Split(',');
                        foreach (string v in ids)
                        {
                            retList.Add(v);
                        }
                    }
                }
                catch (Exception e)
                {
                    // If either query fails, the IDs gathered so far are still returned, so this
                    // property never returns null.
                    this.tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
                }

                return (string[])retList.ToArray(typeof(string));				
            }
		}
		
        public string CPU
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (Exception e)
                {
                    tvsuLogger.Logger.Log(Level.Severe, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }

        public string CPUArchitecture
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Architecture");
                }
                catch (Exception e)
                {
                    tvsuLogger.Logger.Log(Level.Severe, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }

        public string CPUAddressWidth
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (Exception e)
                {
                    tvsuLogger.Logger.Log(Level.Severe, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }

        // Generalized functions for egather data mining
        protected string GetSingleValue(string section, string table, string row, string id, string type)
        {
            string retVal = null;
            
            try
            {
                // Null arguments or a type other than ASC, HEX, DEC or STR throw here, and the
                // catch below logs the error and rethrows it.
                validateArguments(section, table, row, id, type);

                // For GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Model") this builds
                // //SECTION[@ID='SYSTEM SUMMARY']/TABLE[@ID='System
                // Summary']/ROW[@ID='']/ASC[@ID='System Model']/. with the arguments inserted as
                // given.
                string query_string = "//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW[@ID='" + row + "']/" + type + "[@ID='" + id + "']/.";
                XPathNavigator nav = document.CreateNavigator();
                XPathExpression expr;
                XPathNodeIterator iterator;
                
                expr = nav.Compile(query_string);
                iterator = nav.Select(expr);
                // Only the first match in document order is returned. If nothing matches, the loop
                // never runs and the method returns null.
                while(iterator.MoveNext())
                {
                    XPathNavigator node = iterator.Current.Clone();
                    
                    retVal = node.Value.ToString();
                    return retVal;
                }
            }
            catch (Exception e)
            {
                // The error is logged here and then rethrown, so the calling property's catch runs
                // too and usually logs it a second time.
                tvsuLogger.Logger.Log(Level.Severe, "Error gathering single value", e);
                throw e;
            }
            return null;
        }

        protected string[] GetMultipleValues(string section, string table, string id, string type)
        {
            // Validation and query compilation happen outside the try, so bad arguments throw to
            // the caller. A failure while reading nodes is logged and gives null.
            validateArguments(section, table, id, type);

            // This is the same path as GetSingleValue without the row ID test, so it matches the
            // typed element in every ROW of the table and can return an empty array.
            string query_string = "//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW/" + type + "[@ID='" + id + "']/.";
            XPathNavigator nav = document.CreateNavigator();
            XPathExpression expr = nav.Compile(query_string);
            XPathNodeIterator iterator = nav.Select(expr);

            try
            {
                // Count is read before iterating, which sizes the array to exactly the number of
                // matches.
                string[] ret = new string[iterator.Count];
                int i = 0;
                while (iterator.MoveNext())
                {
                    XPathNavigator node = iterator.Current.Clone();

                    ret[i] = node.Value.ToString();
                    i++;
                }

                return ret;
            }
            catch (Exception e)
            {
                tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
            }
            return null;
        }

        // One value per row of the table, empty for a row without it, so that the values of a row share its index
        protected string[] GetRowValues(string section, string table, string id, string type)
        {
            validateArguments(section, table, id, type);

            // This selects every ROW, then looks for the typed element inside each one. For rows
            // R1 with Service "svc" and R2 without it, asking for Service gives ["svc", ""].
            // Nothing here is caught, so errors reach the caller.
            string query_string = "//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW";
            XPathNavigator nav = document.CreateNavigator();
            XPathNodeIterator iterator = nav.Select(query_string);

            string[] ret = new string[iterator.Count];
            for (int i = 0; iterator.MoveNext(); i++)
            {
                XPathNavigator node = iterator.Current.SelectSingleNode(type + "[@ID='" + id + "']");
                ret[i] = node == null ? "" : node.Value;
            }
            return ret;
        }

        /// <summary>
        /// If any argument is null this throws NullReferenceException, and if the type is not one
        /// of the four element names it throws ArgumentException. The row check happens only in
        /// this overload.
        /// </summary>
        private void validateArguments(string section, string table, string row, string id, string type)
        {
            bool nullValue = (section == null) || (table == null) || (row == null) || (id == null) || (type == null);

            if (nullValue)
            {
                throw new NullReferenceException("Arguments cannot be null");
            }

            bool invalidType = !(type.Equals(ASC) || type.Equals(HEX) || type.Equals(DEC) || type.Equals(STR));

            if (invalidType)
            {
                throw new ArgumentException("Invalid type: " + type);
            }
        }

        private void validateArguments(string section, string table, string id, string type)
        {
            // Multi-row queries have no row ID, so "" fills that slot and passes the null check.
            validateArguments(section, table, "", id, type);
        }

        // All adequate methods to be used in the implementation of the command node
        public string GetAsc(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, ASC);
        }

        public string GetStr(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, STR);
        }

        /// <summary>
        /// A missing element comes back as null, and Convert.ToInt32 turns null into 0. Text that
        /// isn't an int is logged and also gives 0, so a 0 result can't be told apart from a stored
        /// zero. Lookup errors from GetSingleValue are not caught here.
        /// </summary>
        public int GetDec(string section, string table, string row, string id)
        {
            int retVal=0;
            string val;

            val = GetSingleValue(section, table, row, id, DEC);
            try
            {
                retVal = System.Convert.ToInt32(val);
            }
            catch (Exception e)
            {
                tvsuLogger.Logger.Log(Level.Severe, e.Message.ToString());
            }
            return retVal;
        }

        public string GetHex(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, HEX);
        }

        public string[] GetAscs(string section, string table, string id)
        {
            // The plural helpers return every match of the id across all rows of the table, in
            // document order, through GetMultipleValues.
            return GetMultipleValues(section, table, id, ASC);
        }

        public string[] GetStrs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, STR);
        }

        public string[] GetDecs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, DEC);
        }

        public string[] GetHexs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, HEX);
        }

		/// <summary>
		/// Holds one Device Drivers row. ToString puts the four fields one per line inside braces,
		/// and a null field prints as empty.
		/// </summary>
		public class DriverInformation
		{
			private string serviceName;
			private string serviceVersion;
			private string serviceDate;
			private string driverPath;
			
			public override string ToString()
            	{
            		StringBuilder builder = new StringBuilder();
            		
            		builder.Append("{ ---------------------------------Driver Info: \n");
            		builder.Append("  Service Name:\t\t").Append(this.serviceName).Append("\n");
            		builder.Append("  Service Version:\t").Append(this.serviceVersion).Append("\n");
            		builder.Append("  Service Date:\t\t").Append(this.serviceDate).Append("\n");
            		builder.Append("  Drive path:\t\t").Append(this.driverPath).Append("\n");
            		builder.Append("} ");
            		
            		return builder.ToString();
            	}
            		
			public string DriverPath 
			{
				get {return driverPath;}
				set {driverPath = value;}
			}

			public string ServiceDate 
			{
				get {return serviceDate;}
				set {serviceDate = value;}
			}

			public string ServiceName 
			{
				get {return serviceName;}
				set {serviceName = value;}
			}

			public string ServiceVersion 
			{
				get {return serviceVersion;}
				set {serviceVersion = value;}
			}
		}
	}
}
