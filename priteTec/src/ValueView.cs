/*
 * Declares display unit choices for inclination and temperature; inclination numbering jumps from
 * mm_m (1) to deg (3).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Calsaria.WyBus;
using Calsaria.Units;
using Serilog;

namespace priteTec
{
	public enum EDisplayInclinationUnit
	{
		um_m,
		mm_m,

		deg = 3,
		rad,
		mRad,

		raw,
	}

	public enum EDisplayTemperaturUnit
	{
		celcius,
		fahrenheit,
	}
}
