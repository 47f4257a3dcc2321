/*
 * Attaches per-unit data: the base takes postfix, regex and name, AngleUnitType picks linear or
 * tangent conversion, ConversionFactor scales it, and BaseStep sizes linear steps.
 */
namespace Calsaria.Units {
	public class AngleUnitAttribute : UnitAttribute
	{
		public AngleUnitType AngleUnitType { get; private set; }
		public double ConversionFactor { get; private set; }
		public double BaseStep { get; private set; }

		public AngleUnitAttribute(string postFix, string regex, string humanFriendlyResourceName, AngleUnitType angleUnitType, double conversionFactor, double baseStep)
			: base(postFix, regex, humanFriendlyResourceName)
		{
			AngleUnitType = angleUnitType;
			ConversionFactor = conversionFactor;
			BaseStep = baseStep;
		}
	}
}
