/*
 * Reduces package rule trees to a bool. Dependencies, DetectInstall and SeverityOverride wrappers
 * unwrap to their inner rule, And/Or/Not recurse, and detection methods go to a
 * DetectionMethodEvaluator built over the parser. A passing "_Coreq" rule also records the
 * matching candidate update in parentUpdates. These entries build up across EvaluateRule calls
 * until Reset and are returned by GetCoreqUpdates. When useCoreqs is false, coreq rules count as
 * true without being evaluated.
 */
using System;
using Tvsu.Egather;
using Tvsu.Util;

namespace Tvsu.Gur
{
	public class RuleEvaluator
	{
		private static Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
		private const string DETECT_INSTALL		= "DetectInstall";
		private const string DEPENDENCIES		= "Dependencies";
		private const string SEVERITY_OVERRIDE	= "SeverityOverride";

		private const string OR  = @"Or";
		private const string NOT = @"Not";
		private const string AND = @"And";
		private const string COREQ = @"_Coreq";

		/// <summary>
		/// Numbers boolean blocks in log lines only; it is never reset.
		/// </summary>
		private int booleanID;
		private DetectionMethodEvaluator detectionMethodEvaluator;
		private Tvsu.Egather.EgatherParser parser;			
		private bool useCoreqs = true;
		/// <summary>
		/// Used as a set: keys are updates and values are null, so each update appears once.
		/// </summary>
		private System.Collections.Hashtable parentUpdates = new System.Collections.Hashtable();

		public RuleEvaluator(Tvsu.Egather.EgatherParser parser, bool useCoreqs)
		{
			this.parser = parser;
			this.useCoreqs = useCoreqs;
			this.Reset();
			detectionMethodEvaluator = new DetectionMethodEvaluator(parser);
		}

		/// <summary>
		/// Returns null instead of an empty array when no coreq update was recorded.
		/// </summary>
		public Tvsu.Beans.Update[] GetCoreqUpdates()
		{
			if (parentUpdates.Keys.Count == 0)
			{
				return null;
			}	
			Tvsu.Beans.Update[] parentUpdateArray = new Tvsu.Beans.Update[parentUpdates.Keys.Count];
			parentUpdates.Keys.CopyTo(parentUpdateArray,0);		
			return parentUpdateArray;
		}

		public void Reset()
		{
			parentUpdates.Clear();
		}

		/// <summary>
		/// A non-IRule element is unwrapped by ElementName; an unknown name or a wrapper without a
		/// rule counts as an empty rule and gives true. An IRule whose RuleType is neither case
		/// gives false.
		/// </summary>
		public bool EvaluateRule(Telrevex.XmlPackageProcessor.IElement rule)
		{
			bool result = false;
			string type = rule.ElementName;
			if (rule as Telrevex.XmlPackageProcessor.IRule == null)
			{
				Telrevex.XmlPackageProcessor.IRule r = null;
				switch(type)
				{
					case DEPENDENCIES:
						r = ((Telrevex.XmlPackageProcessor.DependenciesElement)rule).Rule;
						break;
					case DETECT_INSTALL:
						r = ((Telrevex.XmlPackageProcessor.DetectInstallElement)rule).Rule;
						break;
					case SEVERITY_OVERRIDE:
						r = ((Telrevex.XmlPackageProcessor.SeverityOverrideElement)rule).Rule;
						break;
				}
				if (r == null)
				{
					logger.Logger.Log(Telrevex.Util.Log.Level.Fine,"This is an empty rule");
					result = true;
				}	
				else
				{
					result = this.EvaluateRule(r);
				}
			}
			else
			{
				switch(((Telrevex.XmlPackageProcessor.IRule)rule).RuleType)
				{
					case Telrevex.XmlPackageProcessor.RuleType.DetectionMethod:
						result = EvaluateDetectionMethod(((Telrevex.XmlPackageProcessor.IRule)rule));
						break;
					case Telrevex.XmlPackageProcessor.RuleType.Boolean:
						result = EvaluateBoolean(((Telrevex.XmlPackageProcessor.IRule)rule));
						break;
				}
			}
			return result;
		}


		private bool EvaluateDetectionMethod(Telrevex.XmlPackageProcessor.IRule rule)
		{
			bool result = false;
			// The name test ignores case, but recording into parentUpdates below needs the exact
			// "_Coreq" spelling.
			if (Telrevex.Util.StringUtilities.Compare( rule.ElementName, COREQ, true ))
			{
				if (this.useCoreqs)
				{
					result = detectionMethodEvaluator.EvalDetectionMethod(rule);
					if ((result) &&(rule.ElementName == COREQ))
					{
						string coreqName = ((Telrevex.XmlPackageProcessor._CoreqElement)rule).Name;
						Tvsu.Beans.Update update = GetCoreqUpdateByName(coreqName);
						if (update != null)
						{
							// Forces false when the named update has no detector or
							// DetectDependence is off, even though detection passed.
							if  ((update.Detector == null) || (!update.Detector.DetectDependence ))
							{
								result = false;
							}
							else if (!this.parentUpdates.ContainsKey(update))
							{
								this.parentUpdates.Add(update,null);
							}
						}				
					}
				}
				else
				{
					logger.Logger.Log(Telrevex.Util.Log.Level.Fine,"Ignoring coreq");
					result = true;
				}
			}
			else
			{
				result = detectionMethodEvaluator.EvalDetectionMethod(rule);
			}
			logger.Logger.Log(Telrevex.Util.Log.Level.Fine,
							 "Detection method evaluated: " + rule.ElementName 
							 + " Result-> " +  result);			
			return result;
		}

		/// <summary>
		/// Takes the first CandidateUpdates entry whose package name equals the coreq name ignoring
		/// case, or null.
		/// </summary>
		private Tvsu.Beans.Update GetCoreqUpdateByName(string coreqName)
		{
			for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
			{
				if (GUR2.CandidateUpdates[i].Package.Name.ToLower() == coreqName.ToLower())
				{
					return GUR2.CandidateUpdates[i];
				}
			}
			return null;
		}

		private bool EvaluateBoolean(Telrevex.XmlPackageProcessor.IRule booleanElement)
		{			
			int currBoolId = this.NextBooleanId();
			bool result = false;
			logger.Logger.Log(Telrevex.Util.Log.Level.Fine,
							 "Begin " + booleanElement.ElementName + " ID: " + currBoolId);

			switch (booleanElement.ElementName )	
			{				
				// Starts true and stops at the first false rule, so an empty list gives true.
				case AND:	
					result = true;
					Telrevex.XmlPackageProcessor.AndElement andElement = (Telrevex.XmlPackageProcessor.AndElement)booleanElement;
					Telrevex.XmlPackageProcessor.RuleList rules = andElement.Rules;
					foreach (Telrevex.XmlPackageProcessor.IRule r in rules)
					{
						result = result && EvaluateRule(r);	
						if (result == false)
						{
							break;
						}
					}								
					break;					
				// Starts false and stops at the first true rule, so an empty list gives false.
				case OR:
					result = false;
					Telrevex.XmlPackageProcessor.OrElement orElement = (Telrevex.XmlPackageProcessor.OrElement)booleanElement;
					Telrevex.XmlPackageProcessor.RuleList rule_list = orElement.Rules;
					foreach (Telrevex.XmlPackageProcessor.IRule r in rule_list)
					{
						result = result || EvaluateRule(r);
						if ( result == true)
						{
							break;
						}
					}						
					break;					
				// Only the first rule is negated and the rest are ignored; an empty list leaves
				// false.
				case NOT:
					Telrevex.XmlPackageProcessor.NotElement notElement = (Telrevex.XmlPackageProcessor.NotElement)booleanElement;
					Telrevex.XmlPackageProcessor.RuleList ruleList = notElement.Rules;
					foreach (Telrevex.XmlPackageProcessor.IRule r in ruleList)
					{	
						result = !EvaluateRule(r);
						break; //only allow 1st enabele rule in NOT block
					}																			
					break;
			}			
			return result;
		}				

		private int NextBooleanId()
		{
			return ++this.booleanID;
		}				
	}
}
