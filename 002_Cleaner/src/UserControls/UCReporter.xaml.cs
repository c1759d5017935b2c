/*
 * Sends a "ReportSelect" event through GAManager2 when the user switches report type in the list,
 * labelling SmartScan entries as junk files and BitFiles entries as large files.
 */
namespace Cleaner.UserControls;

using Cleaner.Models;
using Cleaner.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

public partial class UCReporter : UserControl
{
    public UCReporter()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
    }

    private void typeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Requiring a removed item skips the first selection, where nothing was deselected, so
            // only switches between entries are reported; selections that add more than one item
            // are ignored.
            if (e.RemovedItems.Count > 0 && e.AddedItems.Count == 1)
            {
                ScanEntry addentry = e.AddedItems[0] as ScanEntry;
                // Other entry types send nothing; an item that is not a ScanEntry leaves addentry
                // null, and the resulting exception is swallowed by the empty catch.
                if (addentry.ScanEnrtyType == ScanEnrtyType.SmartScan)
                {
                    GAManager2.SendEvent("Cleaner", "ReportSelect", "JunkFiles", 1L, continuous: true);
                }
                else if (addentry.ScanEnrtyType == ScanEnrtyType.BitFiles)
                {
                    GAManager2.SendEvent("Cleaner", "ReportSelect", "LargeFiles", 1L, continuous: true);
                }
            }
        }
        catch
        {
        }
    }
}
