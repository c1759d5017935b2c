/*
 * Hosts the converter's main window. On load it registers the function buttons and conversion
 * panels, turns App.ConvertType into a SelectedFunctionType, and brings itself to the front.
 * Setting SelectedFunctionType, at startup or from a button, fires a change callback that shows
 * the one matching panel and collapses the rest. The callback also hands any pending start-up file
 * to that panel once and sets each button's IsSelected. The lists must be filled before the
 * property first changes, because the callback walks them.
 */
using pdfconverter.Controls;
using pdfconverter.ConvertPanels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace pdfconverter
{
   public partial class MainWindow : Window
    {
        /// <summary>
        /// Buttons whose IsSelected the change callback sets; filled in Window_Loaded.
        /// </summary>
        List<FunctionButton> FuncButtons = new List<FunctionButton>();
        /// <summary>
        /// Panels the change callback shows or collapses; each is expected to implement
        /// IConvertFunction.
        /// </summary>
        List<UserControl> convertPanels = new List<UserControl>();

        /// <summary>
        /// The callback runs only when the value actually changes, so assigning the current type
        /// again does nothing, and the default None never triggers it.
        /// </summary>
        public static readonly DependencyProperty SelectedFunctionTypeProperty =
            DependencyProperty.Register("SelectedFunctionType", typeof(ConvertFunctionType),
                typeof(MainWindow), new PropertyMetadata(ConvertFunctionType.None, new PropertyChangedCallback(ConvertFunctionChangedCallback)));

        public ConvertFunctionType SelectedFunctionType
        {
            get { return (ConvertFunctionType)GetValue(SelectedFunctionTypeProperty); }
            set { SetValue(SelectedFunctionTypeProperty, value); }
        }
        internal int CfgObj, OcrObj, ImgObj, ScanObj, SvrObj;
        internal bool OCRCreated;

        /// <summary>
        /// File passed in from App, held until the first panel that becomes visible takes it.
        /// </summary>
        private string _selectedFileFromApp = string.Empty;

        public string SelectedFileFromApp
        {
            get { return _selectedFileFromApp; }
            set { _selectedFileFromApp = value; }
        }


        public MainWindow()
        {
            InitializeComponent();

        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FuncButtons.Add(this.FuncButton_PDFToFiles);
            FuncButtons.Add(this.FuncButton_FilesToPDF);
            FuncButtons.Add(this.FunctionButton3);
            FuncButtons.Add(this.FunctionButton4);
            FuncButtons.Add(this.FunctionButton5);

            convertPanels.Add(this.Panel_PdfToFiles);
            convertPanels.Add(this.Panel_WordToPdf);
            convertPanels.Add(this.Panel_ExcelToPdf);
            convertPanels.Add(this.Panel_PPTToPdf);
            convertPanels.Add(this.Panel_ImageToPdf);
            convertPanels.Add(this.Panel_PdfMerge);
            convertPanels.Add(this.Panel_PdfSplit);

            if(!string.IsNullOrEmpty(App.SelectedFile))
            {
                SelectedFileFromApp = App.SelectedFile;
            }

            // Chooses the start-up function from the text of the enum name. Names beginning
            // "PDFTo" open the PDF-to-files panel. Names ending "ToPDF" also retarget the
            // files-to-PDF button: for example, ImageToPDF sets that button's type and the
            // selection to ImageToPDF.
            if (App.ConvertType.ToString().StartsWith("PDFTo", StringComparison.InvariantCultureIgnoreCase))
            {
                SelectedFunctionType = ConvertFunctionType.PDFtoFiles;
            }
            else if (App.ConvertType.ToString().EndsWith("ToPDF", StringComparison.InvariantCultureIgnoreCase))
            {
                switch (App.ConvertType)
                {
                    case FileCovertType.ImageToPDF:
                        FuncButton_FilesToPDF.ButtonFunctionType = ConvertFunctionType.ImageToPDF;
                        SelectedFunctionType = ConvertFunctionType.ImageToPDF;
                        break;
                    case FileCovertType.ExcelToPDF:
                        FuncButton_FilesToPDF.ButtonFunctionType = ConvertFunctionType.ExcelToPDF;
                        SelectedFunctionType = ConvertFunctionType.ExcelToPDF;
                        break;
                    case FileCovertType.WordToPDF:
                        FuncButton_FilesToPDF.ButtonFunctionType = ConvertFunctionType.WordToPDF;
                        SelectedFunctionType = ConvertFunctionType.WordToPDF;
                        break;
                    case FileCovertType.PPTToPDF:
                        FuncButton_FilesToPDF.ButtonFunctionType =ConvertFunctionType.PPTToPDF;
                        SelectedFunctionType = ConvertFunctionType.PPTToPDF;
                        break;
                }

            }
            else
            {
                // Only Merge and Split are handled here; any other value leaves the selection at
                // None, so the callback never runs and the panels keep their initial visibility.
                if (App.ConvertType == FileCovertType.PDFMerge)
                {
                    SelectedFunctionType = ConvertFunctionType.Merge;
                }
                else if (App.ConvertType == FileCovertType.PDFSplit)
                {
                    SelectedFunctionType = ConvertFunctionType.Split;
                }
               

            }

            this.Activate();
            // Setting Topmost on and then off lifts the window above others without keeping it
            // pinned on top.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }

        /// <summary>
        /// Forwards the clicked button's type to the property, which drives the change callback.
        /// </summary>
        private async void FunctionButton_Click(object sender, ConvertFunctionType e)
        {
            this.SelectedFunctionType = e;
        }

        public static void ConvertFunctionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainWindow theWindow = d as MainWindow;
            ConvertFunctionType newFunctionType = (ConvertFunctionType)e.NewValue;

            foreach (UserControl ctrl in theWindow.convertPanels)
            {
                // The as-cast turns null for a panel that does not implement IConvertFunction, so
                // every entry in convertPanels must implement it.
                IConvertFunction iFunction = ctrl as IConvertFunction;
                if (iFunction.GetPanelFunctionType() == newFunctionType)
                {
                    ctrl.Visibility = Visibility.Visible;


                    // The start-up file goes only to the first panel shown, and clearing it stops
                    // later switches from loading it again.
                    if (!string.IsNullOrWhiteSpace(theWindow.SelectedFileFromApp))
                    {
                        iFunction.SetInitialFileForConvert(theWindow.SelectedFileFromApp);
                        theWindow.SelectedFileFromApp = string.Empty;
                    }

                }
                else
                {
                    ctrl.Visibility = Visibility.Collapsed;
                }

            }

            foreach (FunctionButton button in theWindow.FuncButtons)
            {
                // Whether a button is selected comes from FunctionTypeMatch rather than plain
                // equality.
                if (FunctionButton.FunctionTypeMatch(button.ButtonFunctionType, newFunctionType))
                {
                    button.IsSelected = true;
                }
                else
                {
                    button.IsSelected = false;
                }
            }
        }


        /// <summary>
        /// Same path as a button click: the type chosen in the button's source-file-type selection
        /// becomes the window's selected function.
        /// </summary>
        private void FunctionButton2_Selected_SourceFileType(object sender, ConvertFunctionType e)
        {
            SelectedFunctionType = e;

        }

        private void RateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the rating dialog modally, centred on this window, and waits until it closes.
            RateWindow window = new RateWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }
    }
}
