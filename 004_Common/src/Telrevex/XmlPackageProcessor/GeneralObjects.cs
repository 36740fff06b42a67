/*
 * Provides list types for parsed package elements and a process-wide version holder. ElementList
 * wraps an ArrayList of IElement. RuleList and FileList add typed indexers whose setters go
 * through addElementAt, and FileList also carries a list type and a default language.
 * PCDDescriptorVersionValue is created lazily under a lock and holds one version string.
 */
using System;
using System.Collections;

using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	#region collection classes

	/// <summary>
	/// Summary description for ElementList.
	/// </summary>
	[Serializable]
	public class ElementList:IEnumerable
	{
		protected ArrayList list;

		public ElementList()
		{
			this.list = new ArrayList();
		}

		public int Count
		{
			get { return list.Count; }
		}

		protected void addElementAt(int i, IElement element)
		{
			// Setting an index at or past Count appends instead of placing the element at that
			// index. For example, with 2 items, setting [5] stores the element at index 2.
			if(list.Count <= i)
				list.Add(element);
			else
				list[i] = element;
		}

		protected IElement getElementAt(int i)
		{
			return (IElement)list[i];
		}

		public void Remove( IElement element)
		{
			list.Remove(element);
		}

		public void RemoveAt(int i)
		{
			list.RemoveAt(i);
		}

		public int IndexOf(IElement element)
		{
			return list.IndexOf(element);
		}
		
		public override bool Equals(Object obj)
		{
			bool result = false;
			// Lists of different runtime types, such as a RuleList and a FileList, never compare
			// equal even when their contents match.
			if(obj != null && this.GetType().Equals(obj.GetType()))
			{
				ElementList castedObj = obj as ElementList;
				result = Misc.CompareArrays(list.ToArray(),castedObj.list.ToArray(),false);
			}
			return result;
		}
		
		public override String ToString()
		{
			return base.ToString();
		}
		
		public override int GetHashCode()
		{
			// the same elements in any order give the same code, as Equals compares them
			int hash = 0;
			foreach (object element in list)
			{
				// Null elements add nothing to the sum, and the sum wraps on overflow in the
				// default unchecked context.
				hash += element == null ? 0 : element.GetHashCode();
			}
			return hash;
		}

		public void clear()
		{
			list.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	/// <summary>
	/// Summary description for RuleList.
	/// </summary>
	[Serializable]
	public class RuleList:ElementList
	{
		
		public RuleList():base()
		{	
		}

		public IRule this[int i]
		{
			get{return (IRule)getElementAt(i);}
			set{addElementAt(i,value);}
		}

		public RuleList(IRule[] rules)
		{
			// Copies the given array and keeps its element order.
			list = new ArrayList(rules);
		}
		public void Add(IRule rule)
		{
			// Add skips an element that the list already Contains, judged by Equals. Insert and
			// the indexer setter do not make this check.
			if(!list.Contains(rule))
				list.Add(rule);
		}

        public void Insert(int index, IRule rule)
        {
            this.list.Insert(index, rule);
        }
	}

	/// <summary>
	/// Summary description for FileList.
	/// </summary>
	[Serializable]
	public class FileList:ElementList
	{
		private FileListType type;
		/// <summary>
		/// Null until the Default setter assigns it.
		/// </summary>
		private Language defaultLanguage;

		public FileList(FileListType type):base()
		{
			this.type = type;
		}

		public FileList(FileListType type, FileElement[] files):base()
		{
			list = new ArrayList(files);
			this.type = type;
		}

		public FileListType Type
		{
			get {return type; }
		}

		public Language Default
		{
			get {return defaultLanguage;}
			set {defaultLanguage = value;}
		}

		public FileElement this[int i]
		{
			get{return (FileElement)getElementAt(i);}
			set{addElementAt(i,value);}
		}
	}
	#endregion

    /// <summary>
    /// Summary description for PCDDescriptorVersionValue.
    /// Keeps the Webcatalog Version.
    /// 
    /// This follows the Singleton pattern
    /// </summary>
    [Serializable]
    public sealed class PCDDescriptorVersionValue
    {
        //Declare Singleton instance
        static private readonly object locker = new Object();
        static private PCDDescriptorVersionValue instance = null;


        /// <summary>
        /// Null until PCDDescriptorVersion is set.
        /// </summary>
        private string pcdVersion;

        //The instance of the Singleton class
        public static PCDDescriptorVersionValue Instance
        {
            get
            {
                // The lock stops two threads from each creating an instance. The version property
                // itself is read and written without the lock.
                lock (locker)
                {
                    if (instance == null)
                        instance = new PCDDescriptorVersionValue();

                    return instance;
                }

            }
        }

        public string PCDDescriptorVersion
        {
            get { return pcdVersion; }
            set { pcdVersion = value; }
        }
    }
}
