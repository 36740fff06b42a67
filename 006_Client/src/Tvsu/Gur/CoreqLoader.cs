/*
 * Loads a descriptor and walks the rule trees under its DetectInstall and Dependencies, collecting
 * each distinct _Coreq name in the order first met. CoreqNames returns the names as an array.
 */
using System;
using System.Collections;
using Telrevex.XmlPackageProcessor;

namespace Tvsu.Gur
{
    /// <summary>
    /// Reads the names of the packages that the rules of a descriptor name as coreqs (_Coreq)
    /// </summary>
    public class CoreqLoader
    {
        private ArrayList names = new ArrayList();

        /// <param name="descriptorPath">The descriptor file</param>
        public CoreqLoader(string descriptorPath)
        {
            PackageElement package = XmlEngine.LoadPackage(descriptorPath);
            if (package.DetectInstall != null)
            {
                AddCoreqs(package.DetectInstall.Rule);
            }
            if (package.Dependencies != null)
            {
                AddCoreqs(package.Dependencies.Rule);
            }
        }

        public string[] CoreqNames
        {
            get { return (string[])names.ToArray(typeof(string)); }
        }

        /// <summary>
        /// Recurses only through BooleanElement children; other rule types are ignored. A null rule
        /// matches neither test and adds nothing.
        /// </summary>
        private void AddCoreqs(IRule rule)
        {
            if (rule is _CoreqElement)
            {
                string name = ((_CoreqElement)rule).Name;
                // Null names are skipped. Contains keeps a name found in both trees from being
                // listed twice.
                if (name != null && !names.Contains(name))
                {
                    names.Add(name);
                }
            }
            else if (rule is BooleanElement)
            {
                foreach (IRule child in ((BooleanElement)rule).Rules)
                {
                    AddCoreqs(child);
                }
            }
        }
    }
}
