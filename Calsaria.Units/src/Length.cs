using System;
using System.Linq;
using System.Text;

namespace Calsaria.Units {
	/// <summary>
	/// Stores the length in meters and converts to the display unit only for input and output.
	/// </summary>
	public class Length : Unit {

		/// <summary>
		/// The values is handeled internally in meters.
		/// Therefore compareson for lengths without Unit spec is very uncomfortable for the user
		/// </summary>
		private double _meters = 0.0;

		/// <summary>
		/// This is a fast but internal access to the length value
		/// Use it only if you know what you're doing
		/// </summary>
		public double InMeters { get => _meters; set => _meters = value; }

		///<summary>
		/// Use it only if you know what you're doing
		/// </summary>
		public double InUnit { get => _lengthUnit.FromMeters(_meters); set => _meters = _lengthUnit.ToMeters(value); }

		private LengthUnit _lengthUnit = LengthUnit.Meter;
		public LengthUnit LengthUnit { get=>_lengthUnit; set=>_lengthUnit = value;}

		public Length()
		{
		}
		public Length(LengthUnit unit, double lengthInUnit)
		{
			this.LengthUnit = unit;
			InUnit = lengthInUnit;
		}
		public Length(string lengthString)
		{
			// Text without a unit marker is read as meters.
			if (!LengthUnitExtensionMethods.TryParse(out _lengthUnit, out _meters, lengthString, LengthUnit.Meter)) {
				throw new UnitParseException();
			}
		}

		public static explicit operator Length(double lengthInMeters)
		{
			return new Length(LengthUnit.Meter, lengthInMeters);
		}

		public static explicit operator double(Length length)
		{
			return length._meters;
		}

		public static explicit operator Length(string lengthString)
		{
			return new Length(lengthString);
		}

		public Length ToUnit(LengthUnit lengthUnit)
		{
			// Copies the meters unchanged, so the new instance differs only in its display unit.
			return new Length{_lengthUnit = lengthUnit,_meters = _meters};
		}

		public static Length operator +(Length a, Length b)
		{
			// The sum takes the left operand's unit and default format settings.
			return new Length(a.LengthUnit, a.LengthUnit.FromMeters(a.InMeters + b.InMeters));
		}

		public static Length operator -(Length a, Length b)
		{
			return new Length(a.LengthUnit, a.LengthUnit.FromMeters(a.InMeters - b.InMeters));
		}

		public static double operator /(Length a, Length b)
		{
			// Returns a plain ratio, since the units cancel; a zero divisor gives infinity or NaN.
			return a._meters / b._meters;
		}



		public override string ToString()
		{
			return ToString(this._lengthUnit, this._meters, _unitFormatSettings);
		}

		public string ToString(LengthUnit lengthUnit)
		{
			return ToString(lengthUnit, this._meters, _unitFormatSettings);
		}

		public string ToString(double lengthInMeters)
		{
			return ToString(_lengthUnit, lengthInMeters, _unitFormatSettings);
		}

		/// <summary>
		/// Builds a composite format such as "{0:0.000}" for one leading and three trailing digits;
		/// zero trailing digits leaves out the point.
		/// </summary>
		public static string ToString(LengthUnit lengthUnit, double lengthInMeters, UnitFormatSettings unitFormatSettings)
		{
			int leadingDigits = unitFormatSettings.LeadingDigits;
			int trailingDigits = unitFormatSettings.TrailingDigits;

			StringBuilder sb = new StringBuilder();
			sb.Append("{0:");
			while (leadingDigits-- > 0)
			{
				sb.Append('0');
			}
			if (trailingDigits > 0)
			{
				sb.Append('.');
			}
			while (trailingDigits-- > 0)
			{
				sb.Append('0');
			}
			sb.Append('}');
			return lengthUnit.ToString(lengthInMeters, sb.ToString(), unitFormatSettings.ShowPostfix);
		}

		public override double Value { get => _meters; set => _meters = value; }
		public override Enum UnitType { get => this._lengthUnit; set { if(value is LengthUnit lValue ) { _lengthUnit = lValue; } } }

		public override Unit AddStep()
		{
			// One step is one display unit scaled down by the trailing digits, e.g. in millimetres
			// with 2 digits it adds 0.00001 m.
			_meters += _lengthUnit.ToMeters(1.0) / Math.Pow(10, TrailingDigits);
			return this;
		}

		public override Unit SubtractStep()
		{
			_meters -= _lengthUnit.ToMeters(1.0) / Math.Pow(10, TrailingDigits);
			return this;
		}

		/// <summary>
		/// Unlike the constructor, this keeps the current unit even when the text names another; on
		/// failure the value stays as it was.
		/// </summary>
		public override bool TryParse(string s)
		{
			if (!LengthUnitExtensionMethods.TryParse(out _, out var meters, s, _lengthUnit)) {
				return false;
			}
			_meters = meters;
			return true;
		}

		public override Array GetUnitValues() => Enum.GetValues(typeof(LengthUnit));

		public override string ToStringExact() => _lengthUnit.ToString(_meters, "{0}", _unitFormatSettings.ShowPostfix) ;
	}
}
