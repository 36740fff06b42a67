using System;
using Telrevex.XmlPackageProcessor;

using Level = Telrevex.Util.Log.Level;

namespace Tvsu.Gur
{
    /// <summary>
    /// The evaluation of the rules of the package with the RuleEvaluator
    /// </summary>
    public partial class GUR2
    {
        /// <summary>
        /// Whether the update is already installed: its DetectInstall rule is true (false without the rule)
        /// </summary>
        public bool EvaluateDetectInstall()
        {
            if (package.DetectInstall == null)
            {
                return false;
            }
            // false here means _Coreq rules count as true and no coreqs are collected.
            bool result = new RuleEvaluator(egatherParser, false).EvaluateRule(package.DetectInstall);
            logger.Logger.Log(Level.Fine, "DetectInstall of " + package.Name + ": " + result);
            return result;
        }

        /// <summary>
        /// Whether the update applies to this system: its Dependencies rule is true (true without the rule).
        /// </summary>
        /// <param name="useCoreqs">Whether the _Coreq rules are evaluated (and the coreqs they name collected
        /// into CoreqUpdates) or taken as true</param>
        public bool EvaluateDependencies(bool useCoreqs)
        {
            // Cleared first so that, without a Dependencies rule, CoreqUpdates is null instead of
            // an earlier call's result.
            coreqUpdates = null;
            if (package.Dependencies == null)
            {
                return true;
            }
            RuleEvaluator evaluator = new RuleEvaluator(egatherParser, useCoreqs);
            bool result = evaluator.EvaluateRule(package.Dependencies);
            // Collected whether the result is true or false.
            coreqUpdates = evaluator.GetCoreqUpdates();
            logger.Logger.Log(Level.Fine, "Dependencies of " + package.Name + ": " + result);
            return result;
        }

        /// <summary>
        /// Whether the severity of the update changes to the one of its SeverityOverride (false without it)
        /// </summary>
        public bool EvaluateSeverityOverride()
        {
            if (package.SeverityOverride == null)
            {
                return false;
            }
            // As in EvaluateDetectInstall, _Coreq rules count as true.
            return new RuleEvaluator(egatherParser, false).EvaluateRule(package.SeverityOverride);
        }
    }
}
