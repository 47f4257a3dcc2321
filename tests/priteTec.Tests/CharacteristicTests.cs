/*
 * Tests for the characteristic wrappers: which class create picks per channel and mode, how angle
 * and temperature values show in the selected units, how labelled and blob values display, and how
 * Write parses text, reports failures and behaves after disconnecting. xUnit creates a new
 * instance per test, so each test gets a fresh bus and device.
 */
using Calsaria.WyBus;
using priteTec;

namespace priteTec.Tests;

/// <summary>
/// The classes behind the device tree and the values view, on the simulated bus as garbeLio finds
/// its devices: one scan of the standard addresses.
/// </summary>
public class CharacteristicTests
{
    private readonly CalsariaDevice _device;

    /// <summary>
    /// The default config gives a single interface; the scan must find exactly one Zerotronic
    /// device, or Single throws.
    /// </summary>
    public CharacteristicTests()
    {
        var bus = new WyBus(new WyBusConfig());
        var rs485 = bus.Interfaces.Single();
        bus.ScanDevices(new List<CalsariaScanRange> { new CalsariaScanRangeStandardSystem(rs485, 1, 30) });
        _device = bus.Devices.Single(d => d.DeviceType == EDeviceType.Zerotronic);
    }

    /// <summary>
    /// Channels are matched by their type byte; Single demands exactly one service per type.
    /// </summary>
    private CalsariaValueService Channel(EChannelType type) =>
        _device.Services.OfType<CalsariaValueService>().Single(s => s.ChannelType.Value == (byte)type);

    private CalsariaCharacteristicBase DeviceCharacteristic(int index) => _device.GetDeviceService().GetCharacteristicByIndex(index);

    [Fact]
    public void CreatePicksTheClassByChannel()
    {
        var angle = Channel(EChannelType.CHANNEL_TYPE_ANGLE_X);

        Assert.IsType<AngleCharacteristic>(Characteristic.create(angle.Value, CancellationToken.None));
        Assert.IsType<TemperatureCharacteristic>(Characteristic.create(Channel(EChannelType.CHANNEL_TYPE_TEMPERATURE).Value, CancellationToken.None));
        Assert.IsType<Characteristic>(Characteristic.create(angle.SamplingTime, CancellationToken.None));
        Assert.IsType<Characteristic>(Characteristic.create(DeviceCharacteristic(1), CancellationToken.None));
        // Mode 4 shows as "raw" below; in it the angle value is no longer wrapped as an angle.
        angle.Mode.Write(4);
        Assert.IsType<Characteristic>(Characteristic.create(angle.Value, CancellationToken.None));
    }

    [Theory]
    [InlineData(EDisplayInclinationUnit.deg, "+00°04'10\"")]
    [InlineData(EDisplayInclinationUnit.mm_m, "+1.200")]
    [InlineData(EDisplayInclinationUnit.rad, "+0.001")]
    [InlineData(EDisplayInclinationUnit.mRad, "+1.20")]
    [InlineData(EDisplayInclinationUnit.raw, "0.0012")]
    public void AngleIsShownInTheSelectedUnit(EDisplayInclinationUnit unit, string expected)
    {
        // 0.0012 rad is 1.2 mm/m, 1.20 mrad and 4'07.5", which this display rounds to 4'10"; raw
        // shows the stored number unchanged.
        var value = Channel(EChannelType.CHANNEL_TYPE_ANGLE_X).Value;
        value.Write(0.0012);
        var angle = Characteristic.create(value, CancellationToken.None);

        angle.setSelectedUnit(unit, EDisplayTemperaturUnit.celcius);

        Assert.Equal(expected, angle.Value);
        Assert.Equal(unit.ToString(), angle.Unit);
    }

    [Fact]
    public void TemperatureIsShownInBothUnits()
    {
        var value = Channel(EChannelType.CHANNEL_TYPE_TEMPERATURE).Value;
        value.Write(21.5);
        var temperature = Characteristic.create(value, CancellationToken.None);

        Assert.Equal("21.5", temperature.Value);
        temperature.setSelectedUnit(EDisplayInclinationUnit.deg, EDisplayTemperaturUnit.fahrenheit);
        // 21.5 °C × 1.8 + 32 = 70.7 °F.
        Assert.Equal("70.7", temperature.Value);
        Assert.Equal("fahrenheit", temperature.Unit);
    }

    [Fact]
    public void UnitMapShowsLabelsAndPassesOthers()
    {
        var mode = new Characteristic(Channel(EChannelType.CHANNEL_TYPE_ANGLE_X).Mode, CancellationToken.None);

        // Modes 0 and 4 have labels; 5 has none and shows as its number, while UnmappedValue keeps
        // the raw number.
        Assert.Equal("continuous", mode.Value);
        Assert.Equal("0", mode.UnmappedValue);
        Assert.Equal("", mode.Unit);
        Assert.True(mode.Write("4"));
        Assert.Equal("raw", mode.Value);
        Assert.True(mode.Write("5"));
        Assert.Equal("5", mode.Value);
    }

    [Fact]
    public void BlobIsShownAsTextOrHexDump()
    {
        var blob = new Characteristic(DeviceCharacteristic(16), CancellationToken.None);

        // The stored bytes 01 02 FF show as a hex dump line with offset, padding and a character
        // column; written text comes back verbatim, CRLF included.
        Assert.Equal("00000000  01 02 FF " + new string(' ', 15) + " ...\n", blob.Value);
        Assert.True(blob.Write("line 1\r\nline 2"));
        Assert.Equal("line 1\r\nline 2", blob.Value);
    }

    [Fact]
    public void WriteParsesByTypeAndReportsFailures()
    {
        var logLevel = new Characteristic(DeviceCharacteristic(6), CancellationToken.None);
        var value = new Characteristic(Channel(EChannelType.CHANNEL_TYPE_ANGLE_X).Value, CancellationToken.None);
        var name = new Characteristic(DeviceCharacteristic(1), CancellationToken.None);

        // Failures differ: text that is not a number returns false, but a number too large for the
        // field throws OverflowException.
        Assert.True(logLevel.Write("2"));
        Assert.Equal("Warning", logLevel.Value);
        Assert.False(logLevel.Write("two"));
        Assert.Throws<OverflowException>(() => logLevel.Write("300"));
        Assert.True(value.Write("-0.5"));
        Assert.Equal("-0.5", value.UnmappedValue);
        var offset = new Characteristic(Channel(EChannelType.CHANNEL_TYPE_ANGLE_X).GetCharacteristicByIndex(6), CancellationToken.None);
        // The offset accepts an infinity by name but rejects "1,5e".
        Assert.True(offset.Write("-Infinity"));
        Assert.Equal("-Infinity", offset.Value);
        Assert.False(offset.Write("1,5e"));
        Assert.True(name.Write("bench 3"));
        Assert.Equal("bench 3", name.Value);

        // Once disconnected, the write returns false and the last value shown stays.
        _device.Disconnect();
        Assert.False(name.Write("bench 4"));
        Assert.Equal("bench 3", name.Value);
    }

    [Fact]
    public void UpdateValueShowsInfinitiesAndInvalidValues()
    {
        var value = new Characteristic(Channel(EChannelType.CHANNEL_TYPE_ANGLE_X).Value, CancellationToken.None);

        value.UpdateValue(new CalsariaValueBase(double.PositiveInfinity));
        // Infinities use the current culture's double text; NaN gets a placeholder message.
        Assert.Equal(double.PositiveInfinity.ToString(), value.Value);
        value.UpdateValue(new CalsariaValueBase(double.NegativeInfinity));
        Assert.Equal(double.NegativeInfinity.ToString(), value.Value);
        value.UpdateValue(new CalsariaValueBase(double.NaN));
        Assert.Equal("<no valid value>", value.Value);
        value.UpdateValue(new CalsariaValueBase(0.25));
        Assert.Equal("0.25", value.Value);
    }
}
