/*
 * Backs a settings dialog. On load it fills the controls from ConfigManager, ArchiveObserverUtil
 * and DefaultAppManager, and OK writes the controls back to those stores. Default-app ticks are
 * not held until OK: each tick change, the suggest button and the select-all toggle call
 * DefaultAppManager straight away on a worker thread. The language lookup and the extension
 * probing run off the UI thread and return their results through Dispatcher.Invoke or await, so
 * that controls are only touched on the UI thread. Reset reads the stored values back into the
 * controls and saves nothing.
 */
using RaldaLor.Controls;
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace RaldaLor
{
    /// <summary>
    /// SettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Built on first read of Languages and stays null until then.
        /// </summary>
        private ObservableCollection<LanguageModel> languages;

        public ArchiveObserverUtil ArchiveObserverHelper { get => ArchiveObserverUtil.Instance; }

        public ObservableCollection<LanguageModel> Languages
        {
            // The first read builds the list with LanguageModel.Fallback at index 0, followed by
            // each entry of LanguageModel.AllLanguageModel in order; later reads return the same
            // instance.
            get
            {
                if (languages == null)
                {
                    languages = new ObservableCollection<LanguageModel>();
                    languages.Add(LanguageModel.Fallback);
                    foreach (var language in LanguageModel.AllLanguageModel)
                    {
                        languages.Add(language);
                    }
                }
                return languages;
            }
        }

        /// <summary>
        /// Bound to extList and refilled by GetDefaultExtentions; the select buttons read it to
        /// decide which extensions to set or reset.
        /// </summary>
        public ObservableCollection<DefaultAppExtention> Exts = new ObservableCollection<DefaultAppExtention>();

        private bool ExtsHasChange;
        public SettingsWindow()
        {
            InitializeComponent();
            GACheckBox.IsChecked = ConfigManager.IsGAEnabled();
            ExtractCheckBox.IsChecked = ConfigManager.GetOpenInExplore();
            // isGAEnabledMem is set to the stored value here and again in ResetBtn_Click.
            ConfigManager.isGAEnabledMem = ConfigManager.IsGAEnabled();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("SettingWin", "Show", "Count", 1);

            // Maps the stored open-exe mode to a radio button: 0 is extract whole folder, 1 is run
            // only, and 2 or any other value selects always ask. OKBtn_Click writes the same
            // numbers back.
            switch (ConfigManager.GetOpenExeInArchiveWay())
            {
                case 0:
                    radioExtractWholeFolder.IsChecked = true;
                    break;
                case 1:
                    radioRunOnly.IsChecked = true;
                    break;
                case 2:
                default:
                    radioAlwaysAsk.IsChecked = true;
                    break;
            }

            GetLanguageSetting();
            // The resource text holds the placeholder XXX, which is replaced with the product
            // name.
            creatDesktopShortcutBtn.Content = RaldaLor.Properties.Resources.ShortcutWinTitle.Replace("XXX", UtilManager.GetProductName());
            // Awaited in sequence, so the extension list is filled before the observer refresh,
            // and FileReminderCheckBox reflects IsEnabled only after RefreshAsync finishes.
            await GetDefaultExtentions();
            await this.ArchiveObserverHelper.RefreshAsync();
            FileReminderCheckBox.IsChecked = this.ArchiveObserverHelper.IsEnabled;
        }

        private void GetLanguageSetting()
        {
            // The lookup runs on a worker thread; only the assignments to LanguageCombox are
            // marshalled through Dispatcher.Invoke.
            Task.Run(() =>
            {
                var appLang = CultureInfoUtils.GetAPPLanugage();
                // When no Name matches the app language, lang is null and the combo box ends up
                // with no selected item.
                LanguageModel lang = Languages.Where(c => c.Name == appLang).FirstOrDefault();
                int index = Languages.IndexOf(lang);
                index = Math.Max(0, index);
                Dispatcher.Invoke(() =>
                {
                    LanguageCombox.ItemsSource = Languages;
                    LanguageCombox.SelectedItem = lang;
                });
            });
        }

        /// <summary>
        /// Fills the file-type list: one item per extension, ticked when this app is its default.
        /// </summary>
        private async Task GetDefaultExtentions()
        {
            // Each IsDefaultAppForExt probe runs on a worker thread, and ToList forces every probe
            // to finish there before control returns to the UI thread.
            var items = await Task.Run(() => FileExtensionsHelper.compressExtArray_ExtDefaultApp_All.Select(ext =>
            {
                var item = new DefaultAppExtention() { ExtName = ext };
                // The tick is set before checkedChange is attached below, so filling the list
                // cannot reach ItmsCheckedChange.
                item.SetCheckedInBatch(DefaultAppManager.IsDefaultAppForExt(ext));
                return item;
            }).ToList());
            // Clear and Add run after the await, back on the UI thread, because Exts is bound to
            // extList.
            Exts.Clear();
            foreach (var item in items)
            {
                item.checkedChange = ItmsCheckedChange;
                Exts.Add(item);
            }
            extList.ItemsSource = Exts;
        }

        /// <summary>
        /// Reached through checkedChange for a single extension. After sending an event, a ticked
        /// item is made the default and an unticked one is reset, each on a worker thread. A null
        /// sender or a blank name returns at once.
        /// </summary>
        private async void ItmsCheckedChange(DefaultAppExtention sender)
        {
            if (sender == null || string.IsNullOrWhiteSpace(sender.ExtName))
            {
                return;
            }
            var extNames = new[] { sender.ExtName };
            if (sender.IsChecked == false)
            {
                GAManager.SendEvent("DefaultApp", sender.ExtName, "UnSet", 1);

                await Task.Run(() =>
                {
                    DefaultAppManager.ResetDefaultAppForExts(extNames);
                });
            }
            else
            {
                GAManager.SendEvent("DefaultApp", sender.ExtName, "Set", 1);

                await Task.Run(() =>
                {
                    DefaultAppManager.SetDefaultAppForExts(extNames);
                });
            }
        }

        private async void lst_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void creatDesktopShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            // A false result shows the failure message and sends a Fail event; any other result
            // shows the success message.
            var res = ShortcutHelper.AddCurrentAppToDesktop("BreeZip");
            if (res == false)
            {
                System.Windows.MessageBox.Show(RaldaLor.Properties.Resources.ShortcutWinCreateFail.Replace("XXX", UtilManager.GetProductName()), UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Stop);
                GAManager.SendEvent("SettingWin", "DesktopShortcut", "Fail", 1);
            }
            else
            {
                System.Windows.MessageBox.Show(RaldaLor.Properties.Resources.ShortcutWinCreateSucc.Replace("XXX", UtilManager.GetProductName()), UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Information);
                GAManager.SendEvent("SettingWin", "DesktopShortcut", "Success", 1);
            }
        }

        private async void SelectEssentialsBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("SettingWin", "DefaultApp", "SelectSuggest", 1);
            GAManager.SendEvent("DefaultApp", "SelectSuggest", "Count", 1);
            // Each item is ticked or unticked according to whether its extension is in the suggest
            // list. The unticked set is then reset and the ticked set applied.
            var essentials = FileExtensionsHelper.compressExtArray_ExtDefaultApp_Suggest.ToList();
            foreach (var ext in Exts)
            {
                if (essentials.Contains(ext.ExtName))
                {
                    ext.SetCheckedInBatch(true);
                }
                else
                {
                    ext.SetCheckedInBatch(false);
                }
            }
            var deSelectExts = Exts.Where(c => c.IsChecked == false).Select(c => c.ExtName).ToArray();

            var selectExts = Exts.Where(p => p.IsChecked == true).Select(p => p.ExtName).ToArray();
            // WhenAll waits for both calls, which run concurrently on pool threads.
            await Task.WhenAll(new[]
            {
                Task.Run(() =>
                {
                    return DefaultAppManager.ResetDefaultAppForExts(deSelectExts);
                }),
                Task.Run(() =>
                {
                    return DefaultAppManager.SetDefaultAppForExts(selectExts);
                })
            });
        }

        private async void SelectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the toggle state. When Tag is null or anything other than "1", the click
            // selects all and stores 1; "1" clears all and stores 0. For example, the first click
            // sees null, ticks everything, stores 1 and switches the text to the clear-all label.
            var btn = sender as Button;

            bool selectIt = false;
            if (btn.Tag == null || btn.Tag.ToString() != "1")
            {
                //选中
                GAManager.SendEvent("SettingWin", "DefaultApp", "SelectAll", 1);
                GAManager.SendEvent("DefaultApp", "SelectAll", "Count", 1);
                btn.Tag = 1;
                selectIt = true;
                btn.Content = RaldaLor.Properties.Resources.WinSettingAssociateClearAllBtnContent;
            }
            else
            {
                //反选
                GAManager.SendEvent("SettingWin", "DefaultApp", "ClearAll", 1);
                GAManager.SendEvent("DefaultApp", "ClearAll", "Count", 1);
                btn.Tag = 0;
                selectIt = false;
                btn.Content = RaldaLor.Properties.Resources.WinSettingAssociateSelectAllBtnContent;
            }

            foreach (var item in Exts)
            {
                item.SetCheckedInBatch(selectIt);
            }
            if (selectIt)
            {
                var selectExts = Exts.Select(p => p.ExtName).ToArray();
                // ConfigureAwait(false) lets the rest of the method continue off the UI thread; no
                // control is touched after the await.
                await Task.Run(() =>
                {
                    DefaultAppManager.SetDefaultAppForExts(selectExts);

                }).ConfigureAwait(false);
            }
            else
            {
                // The loop above has just unticked every item, so this array holds each extension
                // whose IsChecked reads false afterwards.
                var deSelectExts = Exts.Where(c => c.IsChecked == false).Select(c => c.ExtName).ToArray();
                await Task.Run(() =>
                {
                    DefaultAppManager.ResetDefaultAppForExts(deSelectExts);
                }).ConfigureAwait(false);

            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only this button saves these settings; Cancel just closes the window.
            if (GACheckBox.IsChecked == true)
            {
                ConfigManager.SetGAEnabled(true);
                GAManager.SendEvent("SettingWin", "GAEnable", "Times", 1);
            }
            else
            {
                GAManager.SendEvent("SettingWin", "GADisable", "Times", 1);
                ConfigManager.SetGAEnabled(false);
            }

            if (ExtractCheckBox.IsChecked == true)
            {
                ConfigManager.SetOpenInExplore(true);
            }
            else
            {
                ConfigManager.SetOpenInExplore(false);
            }

            if (FileReminderCheckBox.IsChecked == true)
            {
                ArchiveObserverHelper.IsEnabled = true;
            }
            else
            {
                ArchiveObserverHelper.IsEnabled = false;
            }

            //关联热设置
            if (radioExtractWholeFolder.IsChecked == true)
            {
                ConfigManager.SetOpenExeInArchiveWay(0);
            }
            else if (radioRunOnly.IsChecked == true)
            {
                ConfigManager.SetOpenExeInArchiveWay(1);
            }
            else
            {
                ConfigManager.SetOpenExeInArchiveWay(2);
            }

            var language = LanguageCombox.SelectedItem as LanguageModel;
            if (language != null)
            {
                // The language is saved only when it differs from the current one. The observer is
                // then switched off and, about one second later on a pool thread, switched back on
                // through the Dispatcher.
                if (CultureInfoUtils.GetAPPLanugage() != language?.Name)
                {
                    CultureInfoUtils.SetAPPLanugage(language?.Name ?? "");
                    ArchiveObserverHelper.IsEnabled = false;

                    Task.Factory.StartNew(() =>
                    {
                        //重置ArchiveObserverHelper
                        System.Threading.Thread.Sleep(1000);
                        Dispatcher.Invoke(() =>
                        {
                            ArchiveObserverHelper.IsEnabled = true;
                        });
                    });
                }
            }

            // The message is shown after every setting has been written, whether or not anything
            // changed.
            System.Windows.MessageBox.Show(RaldaLor.Properties.Resources.WinSettingAreApplied, UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            // Restores the controls from the stored values. The default-app ticks are left alone
            // because they were applied when clicked.
            switch (ConfigManager.GetOpenExeInArchiveWay())
            {
                case 0:
                    radioExtractWholeFolder.IsChecked = true;
                    break;
                case 1:
                    radioRunOnly.IsChecked = true;
                    break;
                case 2:
                default:
                    radioAlwaysAsk.IsChecked = true;
                    break;
            }

            GetLanguageSetting();
            GACheckBox.IsChecked = ConfigManager.IsGAEnabled();
            ExtractCheckBox.IsChecked = ConfigManager.GetOpenInExplore();
            FileReminderCheckBox.IsChecked = ArchiveObserverHelper.IsEnabled;

            ConfigManager.isGAEnabledMem = ConfigManager.IsGAEnabled();
        }
    }
}
