using Microsoft.Win32;
using pdfconverter.Controls;
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace pdfconverter
{
    /// <summary>
    /// Feedback form: an optional email, the message and an optional file, posted to the feedback
    /// server (a host not rebuilt) at ConfigManager.GetFeedbackServer() + "/feedback". With no
    /// server set, nothing is sent.
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        public string source = "";
        private string attachFile = null;

        public FeedbackWindow()
        {
            InitializeComponent();
            emailTag.Inlines.Add(FunctionButton.CaptionToInline(Properties.Resources.FeedbackWindowEmailTagText));
            contentTag.Inlines.Add(FunctionButton.CaptionToInline(Properties.Resources.FeedbackWindowDetailTagText));
            GAManager.SendEvent("FeedbackWin", "Show", "Times", 1);
        }

        private void AttachBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                attachFile = dialog.FileName;
                attachFileName.Text = Path.GetFileName(attachFile);
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnSend_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FeedbackWin", "SendBtn", "Click", 1);
            string email = txtEmail.Text.Trim();
            // An empty email is allowed; only a malformed one stops the send.
            if (email.Length > 0 && !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                MessageBox.Show(Properties.Resources.FeedbackWindowInvalidEmailMsgContent, Properties.Resources.FeedbackWindowInvalidEmailMsgTitle, MessageBoxButton.OK);
                return;
            }

            btnSend.IsEnabled = false;
            string server = ConfigManager.GetFeedbackServer();
            bool sent = false;
            if (!string.IsNullOrWhiteSpace(server))
            {
                string description = txtContent.Text;
                try
                {
                    using (HttpClient client = new HttpClient())
                    using (MultipartFormDataContent form = new MultipartFormDataContent())
                    {
                        form.Add(new StringContent(email), "email");
                        form.Add(new StringContent("[User Feedback] " + UtilsManager.GetAppName()), "subject");
                        form.Add(new StringContent(description), "description");
                        form.Add(new StringContent(source ?? ""), "tags");
                        if (attachFile != null && File.Exists(attachFile))
                        {
                            form.Add(new ByteArrayContent(await File.ReadAllBytesAsync(attachFile)), "attachment", Path.GetFileName(attachFile));
                        }
                        HttpResponseMessage response = await client.PostAsync(server.TrimEnd('/') + "/feedback", form);
                        sent = response.IsSuccessStatusCode;
                    }
                }
                catch
                {
                }
            }

            if (sent)
            {
                MessageBox.Show(Properties.Resources.FeedbackWindowSendSuccMsgContent, Properties.Resources.FeedbackWindowSendSuccMsgTitle, MessageBoxButton.OK);
            }
            this.Close();
        }
    }
}
