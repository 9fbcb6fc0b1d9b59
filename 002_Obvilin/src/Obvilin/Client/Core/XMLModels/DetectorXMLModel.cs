using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Obvilin.Client.Core.XMLModels
{
	/// <summary>
	/// One detector's rules in the settings file: a "detector" element with the detector type and
	/// its rules.
	/// </summary>
	[XmlRoot("detector")]
	public class DetectorXMLModel
	{
		public string Type { get; set; }

		[XmlArrayItem("rule")]
		public RuleXMLModel[] Rules { get; set; }
	}

	/// <summary>
	/// One rule in the settings file. The time spans are written as XML durations (TimeSpan
	/// itself does not serialize); the criteria element is kept as it is.
	/// </summary>
	public class RuleXMLModel
	{
		public string Name { get; set; }

		public bool IsEnabled { get; set; }

		public int Occurrences { get; set; }

		public int Priority { get; set; }

		[XmlIgnore]
		public TimeSpan TriggerWindow_TimeSpan { get; set; }

		[XmlElement("TriggerWindow")]
		public string TriggerWindow
		{
			get { return XmlConvert.ToString(TriggerWindow_TimeSpan); }
			set { TriggerWindow_TimeSpan = XmlConvert.ToTimeSpan(value); }
		}

		[XmlIgnore]
		public TimeSpan LockoutDuration_TimeSpan { get; set; }

		[XmlElement("LockoutDuration")]
		public string LockoutDuration
		{
			get { return XmlConvert.ToString(LockoutDuration_TimeSpan); }
			set { LockoutDuration_TimeSpan = XmlConvert.ToTimeSpan(value); }
		}

		public XElement CriteriaWrapper { get; set; }
	}
}
