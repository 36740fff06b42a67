using System;
using System.Collections.Specialized;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// The rule that tells whether the package is already installed.
	/// </summary>
	[Serializable]
	public class DetectInstallElement : IElement
	{
		/// <summary>
		/// Holds only the first child rule of the section. The reader ignores any sibling rules.
		/// </summary>
		private IRule rule;

		public string ElementName { get { return "DetectInstall"; } }
		public IRule Rule { get { return rule; } set { rule = value; } }
	}

	/// <summary>
	/// The rule that tells whether the package applies to the system.
	/// </summary>
	[Serializable]
	public class DependenciesElement : IElement
	{
		private IRule rule;

		public string ElementName { get { return "Dependencies"; } }
		public IRule Rule { get { return rule; } set { rule = value; } }
	}

	/// <summary>
	/// The severity that the package takes when its rule is true.
	/// </summary>
	[Serializable]
	public class SeverityOverrideElement : IElement
	{
		private IRule rule;
		private SeverityType type;

		public string ElementName { get { return "SeverityOverride"; } }
		public IRule Rule { get { return rule; } set { rule = value; } }
		public SeverityType Type { get { return type; } set { type = value; } }
	}

	/// <summary>
	/// And, Or and Not: a boolean operator over the rules it holds.
	/// </summary>
	[Serializable]
	public abstract class BooleanElement : IRule
	{
		/// <summary>
		/// Starts empty. The reader adds every child element in document order, so nested operators
		/// recurse.
		/// </summary>
		private RuleList rules = new RuleList();

		public abstract string ElementName { get; }
		public RuleType RuleType { get { return RuleType.Boolean; } }
		public RuleList Rules { get { return rules; } set { rules = value; } }
	}

	[Serializable]
	public class AndElement : BooleanElement
	{
		public override string ElementName { get { return "And"; } }
	}

	[Serializable]
	public class OrElement : BooleanElement
	{
		public override string ElementName { get { return "Or"; } }
	}

	/// <summary>
	/// True when its first rule is false.
	/// </summary>
	[Serializable]
	public class NotElement : BooleanElement
	{
		public override string ElementName { get { return "Not"; } }
	}

	/// <summary>
	/// A test of the system, named after its element (which starts with "_"), with the values of
	/// its child elements by name, and its Device elements.
	/// </summary>
	[Serializable]
	public class DetectionMethodElement : IRule
	{
		private string elementName;
		/// <summary>
		/// A child name that appears twice keeps both values, and the indexer then returns them
		/// joined by commas.
		/// </summary>
		private NameValueCollection parameters = new NameValueCollection();
		private DeviceElement[] devices = new DeviceElement[0];

		public DetectionMethodElement(string elementName)
		{
			this.elementName = elementName;
		}

		public string ElementName { get { return elementName; } }
		public RuleType RuleType { get { return RuleType.DetectionMethod; } }
		/// <summary>
		/// No setter: the reader fills this collection in place.
		/// </summary>
		public NameValueCollection Parameters { get { return parameters; } }
		public DeviceElement[] Devices { get { return devices; } set { devices = value; } }
	}

	/// <summary>
	/// True when the package of the given name applies too (a co-requisite).
	/// </summary>
	[Serializable]
	public class _CoreqElement : DetectionMethodElement
	{
		public _CoreqElement() : base("_Coreq")
		{
		}

		/// <summary>
		/// Setting Name replaces every value stored under "Name".
		/// </summary>
		public string Name { get { return Parameters["Name"]; } set { Parameters["Name"] = value; } }
	}

	/// <summary>
	/// A device that a detection method queries.
	/// </summary>
	[Serializable]
	public class DeviceElement
	{
		private string type;
		/// <summary>
		/// Read with int.Parse. A missing index attribute passes null and throws, so the whole load
		/// fails.
		/// </summary>
		private int index;
		private string parameter;

		public string Type { get { return type; } set { type = value; } }
		public int Index { get { return index; } set { index = value; } }
		public string Parameter { get { return parameter; } set { parameter = value; } }
	}
}
