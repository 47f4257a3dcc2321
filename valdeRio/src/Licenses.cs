/*
 * Holds a fixed in-memory table of license records, one per application, built once by the static
 * initializer; callers read the list to map an application name to its connect entry and dongle
 * settings.
 */
using System.Collections.Generic;
namespace valdeRio;
public class Licenses
{
    /// <summary>
    /// Entry codes repeat (1 for three applications, 2 for two), and DYNAM and CHART share one
    /// dongle product code that differs only in feature value, so only application and entry names
    /// are unique; the PLOT record sets no dongle fields, leaving its product code null and
    /// features 0.
    /// </summary>
    public static List<LicenseType> LicenseTypes = new List<LicenseType>()
    {
        new LicenseType { ApplicationName = "calsariaDYNAM", CalsariaConnectEntryName = "029-DYNAM", CalsariaConnectEntryCode = 1, CalsariaConnectEntryFlags = 0, DinkeyDongleProdCode = "DYNAM_II", DinkeyDongleProdFeatures = 0 },
        new LicenseType { ApplicationName = "calsariaCHART", CalsariaConnectEntryName = "029-CHART", CalsariaConnectEntryCode = 1, CalsariaConnectEntryFlags = 0, DinkeyDongleProdCode = "DYNAM_II", DinkeyDongleProdFeatures = 1 },
        new LicenseType { ApplicationName = "calsariaINSERT", CalsariaConnectEntryName = "029-INSERT", CalsariaConnectEntryCode = 1, CalsariaConnectEntryFlags = 0, DinkeyDongleProdCode = "WYLERSFT", DinkeyDongleProdFeatures = 0 },
        new LicenseType { ApplicationName = "calsariaELEMENTS", CalsariaConnectEntryName = "029-ELEMENTS", CalsariaConnectEntryCode = 2, CalsariaConnectEntryFlags = 0, DinkeyDongleProdCode = "WYLERSFT", DinkeyDongleProdFeatures = 9 },
        new LicenseType { ApplicationName = "calsariaPROFESSIONAL", CalsariaConnectEntryName = "029-PROF", CalsariaConnectEntryCode = 3, CalsariaConnectEntryFlags = 0, DinkeyDongleProdCode = "WYLERSFT", DinkeyDongleProdFeatures = 143 },
        new LicenseType { ApplicationName = "calsariaSPEC", CalsariaConnectEntryName = "029-SPEC", CalsariaConnectEntryCode = 2, CalsariaConnectEntryFlags = 0, DinkeyDongleProdCode = "WYLERSFT", DinkeyDongleProdFeatures = 65535 },
        new LicenseType { ApplicationName = "calsariaPLOT", CalsariaConnectEntryName = "calsariaPLOT", CalsariaConnectEntryCode = 4, CalsariaConnectEntryFlags = 0 }
    };
}
