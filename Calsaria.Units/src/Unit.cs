using System;

namespace Calsaria.Units {
	/// <summary>
	/// Base of Angle and Length: a value held in the base unit, the display unit and the format
	/// settings used to write it.
	/// </summary>
	public abstract class Unit {

		protected UnitFormatSettings _unitFormatSettings = new UnitFormatSettings(1, 3);
		public UnitFormatSettings UnitFormatSettings { get => _unitFormatSettings; set => _unitFormatSettings = value; }

		public int TrailingDigits => _unitFormatSettings.TrailingDigits;

		public abstract double Value { get; set; }
		public abstract Enum UnitType { get; set; }

		public abstract Unit AddStep();
		public abstract Unit SubtractStep();
		public abstract bool TryParse(string s);
		public abstract Array GetUnitValues();
		public abstract string ToStringExact();
	}
}
