/*
 * Describes one licensable application as a JSON-serializable record, pairing its name with a
 * connect entry and a dongle product code and feature value.
 */
using System.Text.Json.Serialization;

namespace valdeRio;
public class LicenseType
{
    /// <summary>
    /// System.Text.Json uses these camelCase keys, not the C# property names.
    /// </summary>
    [JsonPropertyName("applicationName")]
    public string? ApplicationName { get; set; }

    [JsonPropertyName("calsariaConnectEntryName")]
    public string? CalsariaConnectEntryName { get; set; }

    [JsonPropertyName("calsariaConnectEntryCode")]
    public uint CalsariaConnectEntryCode { get; set; }

    [JsonPropertyName("calsariaConnectEntryFlags")]
    public uint CalsariaConnectEntryFlags { get; set; }

    [JsonPropertyName("dinkeyDongleProdCode")]
    public string? DinkeyDongleProdCode { get; set; }

    [JsonPropertyName("dinkeyDongleProdFeatures")]
    public uint DinkeyDongleProdFeatures { get; set; }
}
