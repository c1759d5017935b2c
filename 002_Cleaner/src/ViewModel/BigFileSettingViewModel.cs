/*
 * Holds one observable setting for a WPF view model: LimitSize starts at 10485760 (10 × 1024 ×
 * 1024), and bound views are notified whenever it changes.
 */
using System;
using System.Collections.Generic;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cleaner.Utils;
using Cleaner.Models;
using Microsoft.Win32;
using System.Windows;
using Cleaner.Properties;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Cleaner.ViewModel
{
    public class BigFileSettingViewModel:ObservableObject
    {
        private long limitSize = 10485760;
        public List<String> BigGileScanFolders = new List<string>();
        private List<string> bigGileScanFoldersfolders = new List<string>();

        public BigFileSettingViewModel()
        {
            
        }

        public long LimitSize
        {
            get
            {
                return limitSize;
            }
            // CommunityToolkit's SetProperty stores the value and raises PropertyChanged only when
            // the new value differs from the current one.
            set => SetProperty(ref limitSize, value);
        }
    }
}
