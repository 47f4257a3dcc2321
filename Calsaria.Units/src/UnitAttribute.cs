using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace Calsaria.Units {
	/// <summary>
	/// Postfix, recognition pattern and name of one unit. The name is looked up in UnitNames.resx by
	/// LocalizationKey, else by the resource name given; without either the postfix stands in.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class UnitAttribute : Attribute
	{
		private static readonly ResourceManager _names = new ResourceManager("Calsaria.Units.UnitNames", typeof(UnitAttribute).Assembly);

		private Regex _regex;
		private string _regularExpression;
		private readonly string _humanFriendlyResourceName;

		public string PostFix { get; private set; }

		public string RegularExpression { get => _regularExpression; set { _regularExpression = value; _regex = null; } }

		public string LocalizationKey { get; set; }

		/// <summary>
		/// Null when the unit has no pattern, so it cannot be recognised in text.
		/// </summary>
		public Regex Regex => string.IsNullOrEmpty(_regularExpression) ? null : _regex ??= new Regex(_regularExpression, RegexOptions.Compiled);

		public UnitAttribute(string postFix, string regex, string humanFriendlyResourceName = null)
		{
			PostFix = postFix;
			_regularExpression = regex;
			_humanFriendlyResourceName = humanFriendlyResourceName;
		}

		public string HumanFriendlyNameNoPostFix
		{
			get
			{
				var key = string.IsNullOrEmpty(LocalizationKey) ? _humanFriendlyResourceName : LocalizationKey;
				return (string.IsNullOrEmpty(key) ? null : _names.GetString(key)) ?? PostFix;
			}
		}

		public string HumanFriendlyName => HumanFriendlyNameNoPostFix + (PostFix.StartsWith("[") ? " " + PostFix : " [" + PostFix + "]");

		public MatchCollection MatchRegex(string text) => Regex?.Matches(text);
	}

	public class TemperatureUnitAttribute : UnitAttribute
	{
		public TemperatureUnitAttribute(string postFix, string regex) : base(postFix, regex)
		{
		}
	}

	public class TimeUnitAttribute : UnitAttribute
	{
		/// <summary>
		/// Length of one unit in 100-nanosecond ticks.
		/// </summary>
		public long UnitFactor { get; set; }

		public TimeUnitAttribute(string postFix, string regex) : base(postFix, regex)
		{
		}
	}

	public static class UnitAttributeExtensionMethods
	{
		private static readonly ConcurrentDictionary<Enum, UnitAttribute> _attributes = new ConcurrentDictionary<Enum, UnitAttribute>();

		public static UnitAttribute GetUnitAttribute(this Enum value) =>
			_attributes.GetOrAdd(value, v => v.GetType().GetField(v.ToString()).GetCustomAttribute<UnitAttribute>());
	}
}
