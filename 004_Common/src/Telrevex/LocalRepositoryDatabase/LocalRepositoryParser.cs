/*
 * Supplies an XPath context that adds one custom function, equals, which compares two strings or
 * node values without regard to case by upper-casing both in the invariant culture.
 * ResolveFunction returns the function only when some prefix registered in the context maps to
 * EqualsFunction.Namespace and the requested name is equals; in every other case it returns null.
 * No variables are resolved.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Telrevex.Util.Log;

namespace Telrevex.LocalRepositoryDatabase
{
    
    internal class DatabaseCustomContext : XsltContext
    {

        public DatabaseCustomContext() : base()
        {          
        }
        public DatabaseCustomContext(NameTable table) : base(table)
        {
        }

        public override bool Whitespace
        {
            get { return true; }
        }


        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return (0);
        }


        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return (true);
        }

        #region Resolve custom functions
        /// <summary>
        /// The prefix passed in is not compared: once any registered prefix maps to the custom
        /// namespace, a call named equals resolves under whatever prefix it used.
        /// </summary>
        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            IXsltContextFunction xsltContextFunction = null;
            bool customNamespaceFound = false;
            foreach (string knownPrefix in this)
            {
                if (LookupNamespace(knownPrefix) == EqualsFunction.Namespace)
                {
                    customNamespaceFound = true;
                    break;
                }
            }
            if (customNamespaceFound)
            {
                if (name == EqualsFunction.FunctionName)
                {
                    xsltContextFunction = new EqualsFunction();
                }

            }

            return xsltContextFunction;
        }
        private class EqualsFunction : IXsltContextFunction
        {
            public const string Namespace = "http://telrevex.local/";
            public const string FunctionName = "equals";
            /// <summary>
            /// Both arguments are declared Any, so strings and node-sets pass resolution;
            /// GetStringFromInvokeArgument narrows them when the function runs.
            /// </summary>
            readonly XPathResultType[] m_argTypes = new XPathResultType[] { XPathResultType.Any, XPathResultType.Any };

            public XPathResultType[] ArgTypes
            {
                get { return (m_argTypes); }
            }
            /// <summary>
            /// A string is used as is; a node-set contributes only its first node's string value,
            /// so an attribute node with value "abc" gives "abc". An empty node-set, or any other
            /// argument type such as a number or boolean, throws ArgumentException.
            /// </summary>
            private String GetStringFromInvokeArgument(Object arg)
            {
                String retvalue = null;
                if (arg is String)
                {
                    retvalue = (String)arg;
                }
                else if (arg is XPathNodeIterator)
                {
                    XPathNodeIterator iterator = (XPathNodeIterator)arg;
                    if (iterator.MoveNext())
                    {
                        XPathNavigator navigator = iterator.Current;
                        retvalue = navigator.ToString();
                    }
                    else
                    {
                        throw new ArgumentException("One of argument doesn't expand as string.");
                    }
                }
                else
                {
                    throw new ArgumentException("Equals() only support string or node path");
                }

                return retvalue;
            }

            /// <summary>
            /// Both values are upper-cased with the invariant culture before ==, so equals('Abc',
            /// 'aBC') compares "ABC" with "ABC" and returns true.
            /// </summary>
            public Object Invoke(XsltContext xsltContext, Object[] args, XPathNavigator docContext)
            {
                if (args.Length != 2)
                {
                    throw new ArgumentException("Equals() only takes two arguments");
                }
                String str1 = GetStringFromInvokeArgument(args[0]).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                String str2 = GetStringFromInvokeArgument(args[1]).ToUpper(System.Globalization.CultureInfo.InvariantCulture);

                return (str1 == str2);
            }

            public int Maxargs
            {
                get
                {
                    return 2;
                }
            }

            public int Minargs
            {
                get
                {
                    return 2;
                }
            }

            public XPathResultType ReturnType
            {
                get
                {
                    return XPathResultType.Boolean;
                }
            }
        }
        #endregion Resolve custom functions

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return null;
        }
    }
    
}
