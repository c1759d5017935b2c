/*
 * Implements a selectable button for one conversion function. When file-type selection is on,
 * clicking opens a context menu of source types instead of raising Click. The function type drives
 * the caption: changing it calls UpdateButtonText, which sets ButtonText, and that property's
 * callback parses the resource string as XAML inlines into the text block. IsSelected switches
 * between two borders. Self_Loaded repeats that visual setup, because property callbacks do not
 * run for default values. Each menu item holds an enum member name in its Tag, which both the
 * check-mark refresh and the selection handler parse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using pdfconverter.Properties;

namespace pdfconverter.Controls
{
    /// <summary>
    /// FunctionButton.xaml 的交互逻辑
    /// </summary>
    public partial class FunctionButton : UserControl
    {
        /// <summary>
        /// The default caption is the literal "ButtonText". Every change goes through
        /// ButtonTextChangedCallback, so the text is shown as inlines rather than assigned as plain
        /// text.
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register(
                nameof(ButtonText),
                typeof(string),
                typeof(FunctionButton),
                new PropertyMetadata("ButtonText", ButtonTextChangedCallback));

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        /// <summary>
        /// Captions hold XAML inlines (Run, LineBreak), so they are shown as inlines, not as text.
        /// </summary>
        public static void ButtonTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FunctionButton fBtn = (FunctionButton)d;
            // Clearing first keeps exactly one Span in the block; without it, each change would
            // append another caption.
            fBtn.ButtonTextBlock.Inlines.Clear();
            fBtn.ButtonTextBlock.Inlines.Add(CaptionToInline((string)e.NewValue));
        }

        /// <summary>
        /// A caption's inline markup as one Span; text that is not such markup stays plain text.
        /// </summary>
        public static Inline CaptionToInline(string caption)
        {
            try
            {
                // Wrapping the caption in a Span with the presentation namespace lets markup such
                // as "Word<LineBreak/>PDF" parse. Unbalanced tags or a bare '&' make parsing
                // throw, and the catch handles them.
                return (Inline)XamlReader.Parse("<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + caption + "</Span>");
            }
            catch
            {
                // The whole string, markup characters included, is shown as literal text.
                return new Run(caption);
            }
        }

        /// <summary>
        /// This is only read on click, on load and on selection change, so changing it later does
        /// not show or hide the drop-down arrow by itself.
        /// </summary>
        public static readonly DependencyProperty ShowFileTypeSelectionProperty =
            DependencyProperty.Register(
                nameof(ShowFileTypeSelection),
                typeof(bool),
                typeof(FunctionButton),
                new PropertyMetadata(false));

        public bool ShowFileTypeSelection
        {
            get { return (bool)GetValue(ShowFileTypeSelectionProperty); }
            set { SetValue(ShowFileTypeSelectionProperty, value); }
        }



        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                nameof(IsSelected),
                typeof(bool),
                typeof(FunctionButton),
                new PropertyMetadata(false, IsSelectedChangedCallback));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The registered name "FunctionType" differs from the wrapper name ButtonFunctionType. The
        /// default, WordToPDF, sets no caption until Self_Loaded runs.
        /// </summary>
        public static readonly DependencyProperty FunctionTypeProperty =
            DependencyProperty.Register(
                "FunctionType",
                typeof(ConvertFunctionType),
                typeof(FunctionButton),
                new PropertyMetadata(ConvertFunctionType.WordToPDF, FunctionTypeChangedCallback));

        public ConvertFunctionType ButtonFunctionType
        {
            get { return (ConvertFunctionType)GetValue(FunctionTypeProperty); }
            set { SetValue(FunctionTypeProperty, value); }
        }

        public static void FunctionTypeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FunctionButton fBtn = (FunctionButton)d;

            ConvertFunctionType newType = (ConvertFunctionType)(e.NewValue);
            // Sets ButtonText, which re-renders the caption through ButtonTextChangedCallback.
            fBtn.UpdateButtonText(newType);
        }

        /// <summary>
        /// Both events pass the current function type. Click fires only when no file-type menu is
        /// shown; SourceFileTypeSelected fires only after a menu choice.
        /// </summary>
        public event EventHandler<ConvertFunctionType> Click;

        public event EventHandler<ConvertFunctionType> SourceFileTypeSelected;

        public FunctionButton()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The check marks are refreshed before the menu opens, so it marks the type currently
            // chosen.
            UpdateCheckStatus();

            if (ShowFileTypeSelection)
            {
                ContextMenu cm = this.FindResource("cmButton") as ContextMenu;

                // The menu is anchored to the clicked button, moved 50 units left and 5 down, and
                // opened by setting IsOpen.
                cm.PlacementTarget = sender as Button;
                cm.HorizontalAlignment = HorizontalAlignment.Center;
                cm.VerticalOffset = 5;
                cm.HorizontalOffset = -50;
                cm.IsOpen = true;
            }
            else
            {
                Click?.Invoke(this, ButtonFunctionType);
            }
        }

        private void UpdateCheckStatus()
        {
            ContextMenu cm = this.FindResource("cmButton") as ContextMenu;
            foreach (object item in cm.Items)
            {
                MenuItem menuItem = item as MenuItem;

                // Each Tag must hold an enum member name such as "ExcelToPDF"; Enum.Parse throws
                // on any other text.
                ConvertFunctionType type = (ConvertFunctionType)(Enum.Parse(typeof(ConvertFunctionType), menuItem.Tag.ToString()));
                menuItem.IsChecked = type == ButtonFunctionType;
            }
        }

        private void UpdateButtonText(ConvertFunctionType cvtType)
        {
            // Only the four to-PDF types have captions; any other type leaves ButtonText
            // unchanged.
            switch (cvtType)
            {

                case ConvertFunctionType.WordToPDF:

                    ButtonText = Properties.Resources.WordToPDFBtnText;
                    break;
                case ConvertFunctionType.ExcelToPDF:

                    ButtonText = Properties.Resources.ExcelToPDFBtnText;
                    break;
                case ConvertFunctionType.PPTToPDF:

                    ButtonText = Properties.Resources.PPTToPDFBtnText;
                    break;
                case ConvertFunctionType.ImageToPDF:

                    ButtonText = Properties.Resources.ImageToPDFBtnText;
                    break;
            }
        }

        public static void IsSelectedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FunctionButton fBtn = (FunctionButton)d;
            if ((bool)e.NewValue == true)
            {
                fBtn.Border_Selected.Visibility = Visibility.Visible;
                fBtn.Border_NotSelected.Visibility = Visibility.Collapsed;
            }
            else
            {
                fBtn.Border_Selected.Visibility = Visibility.Collapsed;
                fBtn.Border_NotSelected.Visibility = Visibility.Visible;
            }


            // The arrow is re-evaluated here as well, so it follows ShowFileTypeSelection as it
            // stands at the last selection change.
            fBtn.DropDown_Image.Visibility = fBtn.ShowFileTypeSelection ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Self_Loaded(object sender, RoutedEventArgs e)
        {
            Border_Selected.Visibility = IsSelected ? Visibility.Visible : Visibility.Collapsed;
            Border_NotSelected.Visibility = IsSelected ? Visibility.Collapsed : Visibility.Visible;
            if (ShowFileTypeSelection)
            {
                DropDown_Image.Visibility = Visibility.Visible;
            }
            else
            {
                DropDown_Image.Visibility = Visibility.Collapsed;
            }

            // This call is needed because the default WordToPDF never triggers
            // FunctionTypeChangedCallback; without it, the caption would stay "ButtonText".
            UpdateButtonText(ButtonFunctionType);
        }

        private void MenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            ConvertFunctionType type = (ConvertFunctionType)(Enum.Parse(typeof(ConvertFunctionType), menuItem.Tag.ToString()));
            // Setting the type updates the caption through the property callback before any
            // listener is notified.
            ButtonFunctionType = type;

            SourceFileTypeSelected?.Invoke(this, ButtonFunctionType);

        }

        /// <summary>
        /// Treats the four to-PDF types as one group, so WordToPDF matches ImageToPDF. PDFtoFiles,
        /// Split, Merge and Compress each match only themselves. None, or any value outside these,
        /// never matches.
        /// </summary>
        public static bool FunctionTypeMatch(ConvertFunctionType type1, ConvertFunctionType type2)
        {
            switch (type1)
            {
                case ConvertFunctionType.WordToPDF:
                case ConvertFunctionType.ExcelToPDF:
                case ConvertFunctionType.PPTToPDF:
                case ConvertFunctionType.ImageToPDF:

                    if (type2 == ConvertFunctionType.WordToPDF || type2 == ConvertFunctionType.ExcelToPDF || type2 == ConvertFunctionType.PPTToPDF || type2 == ConvertFunctionType.ImageToPDF)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                case ConvertFunctionType.PDFtoFiles:
                case ConvertFunctionType.Split:
                case ConvertFunctionType.Merge:
                case ConvertFunctionType.Compress:
                    return type1 == type2;

                default:
                    return false;
            }
        }
    }

}
