/*
 * Thrown by AngleUnitTypeConverter when angle text cannot be parsed.
 */
using System;

namespace Calsaria.Units {
	public class UnitParseException : Exception {
		public UnitParseException()
		{
		}

		public UnitParseException(string message) : base(message)
		{
		}
	}
}
