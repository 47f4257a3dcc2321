/*
 * Checks that the license catalogue serialises with camelCase names and survives a round trip
 * unchanged, and that dongle codes with their feature bits tell entries apart.
 */
using System.Text.Json;
using valdeRio;

namespace valdeRio.Tests;

public class LicensesTests
{
    [Fact]
    public void CatalogueSerialisesWithCamelCaseNamesAndReadsBackEqual()
    {
        var json = JsonSerializer.Serialize(Licenses.LicenseTypes);

        Assert.Contains("\"applicationName\":\"calsariaDYNAM\"", json);
        Assert.Contains("\"dinkeyDongleProdFeatures\":143", json);
        var back = JsonSerializer.Deserialize<List<LicenseType>>(json);
        Assert.Equal(json, JsonSerializer.Serialize(back));
    }

    [Fact]
    public void DongleCodeAndFeatureBitsIdentifyOneEntry()
    {
        var withDongle = Licenses.LicenseTypes.Where(l => l.DinkeyDongleProdCode != null).ToList();

        // Tuples compare by value, so Distinct drops a pair only when both code and features
        // repeat.
        var pairs = withDongle.Select(l => (l.DinkeyDongleProdCode, l.DinkeyDongleProdFeatures)).Distinct();
        Assert.Equal(withDongle.Count, pairs.Count());
    }
}
