using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RaldaLor.Controls
{
    /// <summary>
    /// Shows the save folder, with a button to pick another; FolderPath binds two-way by default
    /// </summary>
    public class SaveFolderTextBox : DockPanel
    {
        public static readonly DependencyProperty FolderPathProperty = DependencyProperty.Register(
            "FolderPath", typeof(string), typeof(SaveFolderTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string FolderPath
        {
            get { return (string)GetValue(FolderPathProperty); }
            set { SetValue(FolderPathProperty, value); }
        }

        public SaveFolderTextBox()
        {
            var button = new Button { Content = "...", MinWidth = 30 };
            button.Click += (s, e) =>
            {
                // The dialog opens at the current folder; Cancel leaves FolderPath as it is.
                var dialog = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = FolderPath };
                if (dialog.ShowDialog() == true)
                {
                    // Because of the two-way default, this also updates the bound source.
                    FolderPath = dialog.FolderName;
                }
            };
            // The button is docked right and added first; the text box, added last, fills the
            // remaining width.
            SetDock(button, Dock.Right);
            Children.Add(button);

            var textBox = new TextBox { IsReadOnly = true };
            // One-way: the read-only text box only shows FolderPath, which changes through the
            // button.
            textBox.SetBinding(TextBox.TextProperty, new Binding("FolderPath") { Source = this, Mode = BindingMode.OneWay });
            Children.Add(textBox);
        }
    }
}
