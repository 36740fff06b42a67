using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using Telrevex.Helpcenter.Quest;

namespace Telrevex.LocalRepositoryDatabase
{
    /// <summary>
    /// Reports the progress of the database processing: the packages found, and how many are done.
    /// </summary>
    public delegate void DatabaseEvent(int total, int current);

    /// <summary>
    /// Reads the descriptors of a repository from its index, database.xml:
    /// <code>
    /// &lt;Database&gt;
    ///   &lt;Package url="\folder\folder_2_.xml" fileName="folder_2_.xml" size="2048" displayLicense="NotDisplay"&gt;
    ///     &lt;Mtm&gt;2373&lt;/Mtm&gt; &lt;Os&gt;Windows 7&lt;/Os&gt; &lt;Lang&gt;EN&lt;/Lang&gt; &lt;Agent&gt;&lt;/Agent&gt; (each one or more times)
    ///   &lt;/Package&gt;
    /// &lt;/Database&gt;
    /// </code>
    /// A package is selected when one of its Mtm, Os and Lang equals (ignoring case) one of the given ones,
    /// and, if an agent is given, when it names no Agent or that one.
    /// </summary>
    public class DatabaseProcessor
    {
        private const string PREFIX = "t";
        /// <summary>
        /// The t: prefix in the built expressions resolves through this namespace on the custom
        /// context.
        /// </summary>
        private const string NAMESPACE = "http://telrevex.local/";

        public static event DatabaseEvent DataEvent;

        private DatabaseProcessor()
        {
        }

        /// <param name="mtm">machine types, separated by commas</param>
        /// <param name="os">operating systems, separated by commas</param>
        public static Descriptor[] getDescriptors(string dbFile, string mtm, string os, string oslang, string agent)
        {
            // The whole file is loaded. A missing or malformed file throws here.
            XPathDocument document = new XPathDocument(dbFile);
            XPathNavigator navigator = document.CreateNavigator();
            DatabaseCustomContext context = new DatabaseCustomContext(new NameTable());
            context.AddNamespace(PREFIX, NAMESPACE);

            // mtm, os and oslang must not be null, because Split is called on each. An empty value
            // becomes a single test against ''.
            string condition = AnyEquals("Mtm", mtm) + " and " + AnyEquals("Os", os) + " and " + AnyEquals("Lang", oslang);
            if (agent != null && agent.Length > 0)
            {
                // The agent is optional. A package with no Agent element still matches a given
                // agent.
                condition += " and (not(Agent) or " + AnyEquals("Agent", agent) + ")";
            }
            XPathExpression expression = navigator.Compile("/Database/Package[" + condition + "]");
            // Without this context, t:equals cannot be resolved and Select fails.
            expression.SetContext(context);
            XPathNodeIterator packages = navigator.Select(expression);

            ArrayList descriptors = new ArrayList();
            // Count is taken before iterating. DataEvent fires once per package with (total,
            // 1-based position).
            int total = packages.Count;
            while (packages.MoveNext())
            {
                XPathNavigator package = packages.Current;
                Descriptor descriptor = new Descriptor();
                descriptor.Url = package.GetAttribute("url", "");
                descriptor.FileName = package.GetAttribute("fileName", "");
                string size = package.GetAttribute("size", "");
                // A missing size gives 0. A non-numeric size throws FormatException.
                descriptor.Size = size.Length == 0 ? 0 : int.Parse(size);
                descriptor.DisplayLicense = package.GetAttribute("displayLicense", "");
                descriptors.Add(descriptor);
                if (DataEvent != null)
                {
                    DataEvent(total, descriptors.Count);
                }
            }
            return (Descriptor[])descriptors.ToArray(typeof(Descriptor));
        }

        /// <summary>
        /// (element[t:equals(., 'a')] or element[t:equals(., 'b')]) for the values a,b
        /// </summary>
        private static string AnyEquals(string element, string values)
        {
            ArrayList tests = new ArrayList();
            foreach (string value in values.Split(','))
            {
                // XPath 1.0 literals cannot escape quotes, so a value containing an apostrophe is
                // wrapped in double quotes. "EN, FR" for Lang gives (Lang[t:equals(., 'EN')] or
                // Lang[t:equals(., 'FR')]).
                string literal = value.Trim().IndexOf("'") < 0 ? "'" + value.Trim() + "'" : "\"" + value.Trim() + "\"";
                tests.Add(element + "[" + PREFIX + ":equals(., " + literal + ")]");
            }
            return "(" + string.Join(" or ", (string[])tests.ToArray(typeof(string))) + ")";
        }
    }
}
