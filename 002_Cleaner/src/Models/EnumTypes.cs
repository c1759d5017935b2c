/*
 * Declares enums for the scan entry kind, the stages of a scan and the last sort order chosen.
 * Each member is given an explicit integer value.
 */
namespace Cleaner.Models
{
    public enum ScanEnrtyType
    {
        SmartScan = 0,
        BitFiles = 1,
    }


    public enum ScanStatus
    {
        Idle = 0,
        Scanning = 1,
        Generating = 2,
        Succ = 3,
        Cleanning = 4,
        Cleanned = 5,
        Error = 6,
    }

    public enum LastSortType
    {
        AscendingByName = 0,
        DescendingByName = 1,
        AscendingBySize = 2,
        DescendingBySize = 3
    }
}
