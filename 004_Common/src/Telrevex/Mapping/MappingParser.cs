/*
 * Reads a mapping XML file into two lookup tables: OS entries keyed by an OSeGatherer, and
 * Language entries keyed by their TLA text. The constructor parses at once, so a parser is either
 * fully loaded or its constructor has thrown. parse loads the document and hands every element
 * named OS and every element named Language, at any depth, to loadOSs and loadLanguages. Those
 * read child texts through getChildValue and wrap their Hashtable in OSs or Languages, whose
 * indexers throw NullReferenceException for an absent key.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;

namespace Telrevex.Mapping
{
	public class MappingParser
	{
		private string file;
		private OSs oss;
		private Languages languages;

		public MappingParser(string file)
		{
			// A null path is rejected before parse runs, so the error names the mapping file
			// rather than coming from the XML loader.
			if (file == null)
			{
				throw new NullReferenceException("The mapping interface path file is null");
			}
			this.file = file;
			parse();
		}

		public OSs OSs
		{
			get{return oss;}
		}
		public Languages Languages
		{
			get{return languages;}
		}


		private void parse()
		{
			XmlTextReader reader = new XmlTextReader(file);
			XmlDataDocument doc = new XmlDataDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched
			// during Load.
			doc.XmlResolver = null;
			doc.Load(file);
			// loads the OSs
			loadOSs(doc.GetElementsByTagName("OS"));
			// loads the languages
			loadLanguages(doc.GetElementsByTagName("Language"));
		}

		private void loadOSs(System.Xml.XmlNodeList list)
		{
			if (list != null)
			{
				Hashtable table = new Hashtable();
				OS os;
				foreach(XmlNode node in list)
				{
					os = new OS();
					XPathNavigator nav = node.CreateNavigator();
					string osTvtia = getChildValue(nav, "OSTVIA");
					OSeGatherer key = new OSeGatherer(osTvtia);
					os.OSeGatherer = key;
					os.OSPCDPackSpec = getChildValue(nav, "OSPCDPackSpec");
					os.OSQuest = getChildValue(nav, "OSQuest");
					// When several OS elements carry the same OSTVIA text, the first is kept and
					// later ones are dropped. OSeGatherer is a struct with one string field, so
					// keys compare by that string.
					if (!table.ContainsKey(os.OSeGatherer))
					{
						table.Add(os.OSeGatherer, os);
					}
				}
				oss = new OSs(table);
			}
		}

		private void loadLanguages(System.Xml.XmlNodeList list)
		{
			if (list != null)
			{
				Hashtable table = new Hashtable();
				Language lang;
				foreach(XmlNode node in list)
				{
					lang = new Language();
					XPathNavigator nav = node.CreateNavigator();
					lang.TLA = getChildValue(nav, "TLA");
					lang.StrippedTLA = getChildValue(nav, "StrippedTLA");
					lang.ModTLA = getChildValue(nav, "ModTLA");
					lang.Quest = getChildValue(nav, "QuestLang");
					lang.NLS = getChildValue(nav, "NLS");
					lang.LPS = getChildValue(nav, "LPS");
					// The first Language with a given TLA wins. A Language element with no TLA
					// child yields a null key, which Hashtable rejects with ArgumentNullException,
					// ending the whole parse.
					if (!table.ContainsKey(lang.TLA))
					{
						table.Add(lang.TLA, lang);
					}
				}
				languages = new Languages(table);
			}
		}

		private XPathNavigator getChild(XPathNavigator nav, string tag)
		{
			XPathNavigator value = null;
			if (nav != null && tag != null)
			{
				// Only direct children with this local name and no namespace match. The first
				// match is returned, or null when there is none or an argument is null.
				XPathNodeIterator iter = nav.SelectChildren(tag, "");
				if (iter.MoveNext())
				{
					value = iter.Current;
				}
			}
			return value;
		}

		private string getChildValue(XPathNavigator nav, string tag)
		{
			XPathNavigator child = getChild(nav, tag);
			string value = null;
			if (child != null)
			{
				// Value is the concatenated text of the child and all its descendants. A missing
				// child gives null, so struct fields stay null rather than empty.
				value = child.Value;
			}
			return value;
		}
	}

	/// <summary>
	/// Holds the information about the certain OSs objects.
	/// </summary>
	public class OSs
	{
		private IDictionary table;

		public OSs(IDictionary table)
		{
			this.table = table;
		}
		public OS this[OSeGatherer k]
		{
			get
			{
				if (table.Contains(k))
				{
					return (OS) table[k];
				}
				throw new NullReferenceException("There is not entry for key " + k);
			}
		}
	}

	/// <summary>
	/// Holds the information of the languages configured in the 
	/// mapping interface configuration file.
	/// </summary>
	public class Languages
	{
		private IDictionary table;

		public Languages(IDictionary table)
		{
			this.table = table;
		}

		public Language this [string tla]
		{
			get
			{
				if (table.Contains(tla))
				{
					return (Language) table[tla];
				}
				throw new NullReferenceException("There is not entry for the key " + tla);
			}
		}
	}

	public struct OS
	{
		private OSeGatherer oseg;
		private string ospcds;
		private string osq;

		public string OSPCDPackSpec
		{
			get{return ospcds;}
			set{this.ospcds = value;}
		}

		public string OSQuest
		{
			get{return osq;}
			set{this.osq = value;}
		}
		public OSeGatherer OSeGatherer
		{
			get{return oseg;}
			set{this.oseg = value;}
		}
	}

	public struct OSeGatherer
	{
		private string osTvtia;
		
		public OSeGatherer(string osTvtia)
		{
			this.osTvtia = osTvtia;
		}
		public string OSTvtia
		{
			get{return osTvtia;}
			set{osTvtia = value;}
		}
	}

	public struct Language
	{
		private string tla;
		private string stla;
		private string mtla;
		private string quest;
		private string nls;
		private string lps;

		public string TLA
		{
			get{return tla;}
			set{tla = value;}
		}
		public string StrippedTLA
		{
			get{return stla;}
			set{stla = value;}
		}
		public string ModTLA
		{
			get{return mtla;}
			set{mtla = value;}
		}
		public string Quest
		{
			get{return quest;}
			set{quest = value;}
		}
		public string NLS
		{
			get{return nls;}
			set{nls = value;}
		}
		public string LPS
		{
			get{return lps;}
			set{lps = value;}
		}
	}
}
