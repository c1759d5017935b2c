/*
 * Controls access to paid features. It loads store products, shows the purchase dialogs, limits
 * how often the purchase prompt appears each day, and keeps per-feature trial counters in
 * ConfigManager. CheckPaidOrTrialUserAndShowIAP is the usual entry point. It lets paid users
 * through, then asks IsPaidOrTrialUser, which may use up one trial, and shows the trial-end dialog
 * when access is refused. NeedToShowIAP is separate and limits the startup prompt using counters
 * and a timestamp stored through ConfigManager.
 */
using RaldaLor.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Utils
{
    public static class IAPUtils
    {
        /// <summary>
        /// Fire-and-forget: callers cannot await it, any exception is swallowed, and
        /// ConfigureAwait(false) keeps the rest off the UI thread.
        /// </summary>
        public static async void GetIAPProductsAsync()
        {
            try
            {
                await StoreManager.Instance.GetProductsAsync().ConfigureAwait(false);
            }
            catch { }
        }

        // purchase window
        public static void ShowPurchaseWindows(string source)
        {
            IAPWindow2 iapwin = new IAPWindow2(source, "");
            if (iapwin != null)
            {
                // The Show event is sent before ShowDialog, which blocks until the user closes the
                // modal window.
                GAManager.SendEvent("IAPWindow", "Show", source, 1, true);
                iapwin.ShowDialog();
            }
        }

        public static void ShowTrialEndPurchaseWindows(string source)
        {
            IAPWindow3 iapwin = new IAPWindow3(source, "");
            if (iapwin != null)
            {
                GAManager.SendEvent("IAPWindow", "Show", source, 1, true);
                iapwin.ShowDialog();
            }
        }

        public static bool ShowTrialAndPurchaseWindows(string source)
        {
            var trialWindow = new TrialAndPurchaseWindow(source, "");
            bool retv = false;

            if (trialWindow != null)
            {
                // Returns the dialog's result: true only when the window closed with a true
                // DialogResult.
                retv = trialWindow.ShowDialog().Value;
            }

            return retv;
        }

        public static void ShowPaidWindows()
        {
            var trialWindow = new PurchaseWindow();
            if (trialWindow != null)
            {
                try
                {
                    trialWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The window is centred on the main window only when that window is visible;
                    // if setting the owner fails, it keeps CenterScreen and is still shown.
                    if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                    {
                        //如果有的话，从整个应用层上设定一个Owner窗体，让它显示在主窗体中间       
                        trialWindow.Owner = (MainWindow)Application.Current.MainWindow;
                        //将子窗体的位置设定为相对主窗体居中显示       
                        trialWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                }
                catch { }

                trialWindow.ShowDialog();
                trialWindow.Activate();
            }
        }

        // 每天最多弹3次
        // 超过1天的话，恢复可以弹出窗体
        public static bool NeedToShowIAP()
        {
            // Timestamps are seconds since 2000-01-01 local time. Example: the first prompt at
            // time T stores T; the prompts at counts 2 and 3 within 24 hours are allowed, the next
            // returns false, and after T+24h both counters reset to 0.
            if ((DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalSeconds - ConfigManager.GetLastShowIAPTimestamp() < 24 * 3600)
            {
                if (ConfigManager.GetStartupShowIAPOneDayCount() >= 3)
                    return false;
            }
            else
            {
                // The CymevexAI startup ad counter is reset in the same daily window.
                ConfigManager.SetStartupShowIAPOneDayCount(0);
                ConfigManager.SetStartupShowCymevexAIAdOneDayCount(0);
            }

            Int64 iapOnedayCount = ConfigManager.GetStartupShowIAPOneDayCount();
            // While the startup ad is not switched off, the prompt count may not move ahead of the
            // ad count. Example: prompt count 1 and ad count 0 give false; at 1 and 1 the prompt
            // is allowed and its count becomes 2.
            if (ConfigManager.GetNotShowCymevexAIStartupAdFlag() == false)
            {
                Int64 cymevexAIOnedayCount = ConfigManager.GetStartupShowCymevexAIAdOneDayCount();
                if (iapOnedayCount > cymevexAIOnedayCount)
                    return false;
            }

            // The counter increases only when the prompt is allowed.
            ++iapOnedayCount;
            ConfigManager.SetStartupShowIAPOneDayCount(iapOnedayCount);

            // The window starts at the first prompt, not the latest, so the 24 hours run from the
            // first prompt of the day.
            if (iapOnedayCount == 1)
            {
                ConfigManager.SetLastShowIAPTimestamp((long)(DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalSeconds);
            }
            
            return true;
        }

        // check whether paid user or has valid trial account
        public static bool IsPaidOrTrialUser(string source)
        {
            // True means the feature may be used. For trial features, each true answer increases
            // that feature's stored count, so asking the question uses up a trial.
            if (StoreManager.Instance.IsPaidUser())
                return true;

            if (string.IsNullOrEmpty(source) == false)
            {
                // pdf reader show iap except pdf promoting period
                if (source.Equals(".pdf", StringComparison.OrdinalIgnoreCase) || source.Equals("EditPDF", StringComparison.OrdinalIgnoreCase))
                {
                    // PDF sources are allowed unless the PDF reader flag is set.
                    if (ConfigManager.GetIsOpenPdfReaderFlag()) // open pdf by pdf reader
                    {
                        return false;  // show iap
                    }
                    return true;
                }
                // compress image show iap when count > 1 (first trial)
                else if (source.Equals("CompressImage", StringComparison.OrdinalIgnoreCase))
                {
                    // One free use: a stored count of 0 becomes 1 and returns true; every later
                    // call sees 1 and returns false.
                    Int64 trialCnt = ConfigManager.GetIAPTrialCount(TrialItem.CompressImage.ToString());
                    if (trialCnt >= 1)
                    {
                        return false;  // show iap
                    }
                    ++trialCnt;
                    ConfigManager.SetIAPTrialCount(TrialItem.CompressImage.ToString(), trialCnt);
                    return true;
                }
                // compress video show iap when count > 1 (first trial)
                else if (source.Equals("CompressVideo", StringComparison.OrdinalIgnoreCase))
                {
                    Int64 trialCnt = ConfigManager.GetIAPTrialCount(TrialItem.CompressVideo.ToString());
                    if (trialCnt >= 1)
                    {
                        return false;  // show iap
                    }
                    ++trialCnt;
                    ConfigManager.SetIAPTrialCount(TrialItem.CompressVideo.ToString(), trialCnt);
                    return true;
                }
                // compress pdf show iap when count > 1 (first trial)
                else if (source.Equals("CompressPDF", StringComparison.OrdinalIgnoreCase))
                {
                    Int64 trialCnt = ConfigManager.GetIAPTrialCount(TrialItem.CompressPDF.ToString());
                    if (trialCnt >= 1)
                    {
                        return false;  // show iap
                    }
                    ++trialCnt;
                    ConfigManager.SetIAPTrialCount(TrialItem.CompressPDF.ToString(), trialCnt);
                    return true;
                }
                // preview image show iap when count > 3 (test 3 trial)
                else if (source.Equals("PreviewImage", StringComparison.OrdinalIgnoreCase))
                {
                    // Three free uses: counts 0, 1 and 2 pass and are increased, and 3 blocks.
                    Int64 trialCnt = ConfigManager.GetIAPTrialCount(TrialItem.PreviewImage.ToString());
                    if (trialCnt >= 3)
                    {
                        return false;  // show iap
                    }
                    ++trialCnt;
                    ConfigManager.SetIAPTrialCount(TrialItem.PreviewImage.ToString(), trialCnt);
                    return true;
                }
                // Office preview
                else if (source.Equals("Office", StringComparison.OrdinalIgnoreCase))
                {
                    // No trial
                    // show iap
                    return false;
                }
            }

            // Null, empty or unrecognized sources are refused.
            return false;
        }

        public static bool CheckPaidOrTrialUserAndShowIAP(string source)
        {
            if (StoreManager.Instance.IsPaidUser())
                return true;

            // A refused, unpaid user sees the trial-end purchase window, and the method returns
            // false even if a purchase is made there.
            if (IsPaidOrTrialUser(source))
            {
                // welcome to try
                return true;
            }

            // end of trial
            IAPUtils.ShowTrialEndPurchaseWindows(source);
            return false;
        }
    }
}
