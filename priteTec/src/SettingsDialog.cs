/*
 * Pairs each inclination and temperature display unit with the name shown for it, as entries for
 * unit selection lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calsaria.Units;
using Calsaria.WyBus;
using priteTec;

namespace priteTec
{
    /// <summary>
    /// Unit is the value a choice stands for; Name is the text shown.
    /// </summary>
    internal class AngleUnitEntry
    {
        public EDisplayInclinationUnit Unit { get; set; }
        public String Name { get; set; }
        public AngleUnitEntry(EDisplayInclinationUnit unit, string name) { Unit = unit; Name = name; }

    }
    internal class TemperatureUnitEntry
    {
        public EDisplayTemperaturUnit Unit { get; set; }
        public String Name { get; set; }
        public TemperatureUnitEntry(EDisplayTemperaturUnit unit, string name) { Unit = unit; Name = name; }

    }
}
