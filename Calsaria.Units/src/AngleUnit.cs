using System;

namespace Calsaria.Units {
	/// <summary>
	/// Linear units multiply radians; Tangent units multiply the tangent (a slope).
	/// </summary>
	public enum AngleUnitType {
		Linear,
		Tangent,
	}

	/// <summary>
	/// AngleUnitExtensionMethods.Parse tries the patterns in this order, so a unit whose postfix
	/// holds another's comes first (mrad and gon before rad, DMS before deg). Text with ° or ' is
	/// DMS, a bare " arc seconds.
	/// </summary>
	public enum AngleUnit {
		[AngleUnit("[μm/m]", @"[μu]m/m", "Angle_MicroMeterPerMeter", AngleUnitType.Tangent, 1e6, 1e-6)]
		MicroMeterPerMeter,
		[AngleUnit("[mm/m]", @"mm/m", "Angle_MilliMeterPerMeter", AngleUnitType.Tangent, 1e3, 1e-3)]
		MilliMeterPerMeter,
		[AngleUnit("[in/10in]", @"in/10\s*in", "Angle_InchPerTenInch", AngleUnitType.Tangent, 10, 1.0 / 10)]
		InchPerTenInch,
		[AngleUnit("[in/12in]", @"in/12\s*in", "Angle_InchPerTwelveInch", AngleUnitType.Tangent, 12, 1.0 / 12)]
		InchPerTwelveInch,
		[AngleUnit("[‰]", @"‰", "Angle_Promille", AngleUnitType.Tangent, 1e3, 1e-3)]
		Promille,
		[AngleUnit("[μrad]", @"[μu]rad", "Angle_MicroRadian", AngleUnitType.Linear, 1e6, 1e-6)]
		MicroRadian,
		[AngleUnit("[mrad]", @"m[rR]ad", "Angle_MilliRadian", AngleUnitType.Linear, 1e3, 1e-3)]
		MilliRadian,
		[AngleUnit("[gon]", @"gon|grad", "Angle_Gradian", AngleUnitType.Linear, 200 / Math.PI, Math.PI / 200)]
		Gradian,
		[AngleUnit("[rad]", @"rad", "Angle_Radian", AngleUnitType.Linear, 1, 1)]
		Radian,
		[AngleUnit("[mil]", @"mil", "Angle_ArtilleryPromille", AngleUnitType.Linear, 3200 / Math.PI, Math.PI / 3200)]
		ArtilleryPromille,
		/// <summary>
		/// Converts to degrees; ToString splits those into degrees, minutes and seconds, and one base
		/// step is one arc second.
		/// </summary>
		[AngleUnit("[deg]", @"[°'""]", "Angle_Degree_dms", AngleUnitType.Linear, 180 / Math.PI, Math.PI / 648000)]
		Degree_dms,
		[AngleUnit("[deg]", @"deg", "Angle_Degree", AngleUnitType.Linear, 180 / Math.PI, Math.PI / 180)]
		Degree,
		/// <summary>
		/// Found through Degree_dms's pattern: Parse turns a DMS match without ° or ' into this unit.
		/// </summary>
		[AngleUnit("[deg]", @"""", "Angle_Degree_seconds", AngleUnitType.Linear, 648000 / Math.PI, Math.PI / 648000)]
		Degree_seconds,
	}
}
