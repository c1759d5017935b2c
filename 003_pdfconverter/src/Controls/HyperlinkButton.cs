/*
 * Defines a button that opens its NavigateUri through the shell when clicked. The constructor
 * disables the button if a demand for permission over all UI windows fails. Only absolute URIs are
 * launched, and a Win32Exception from the launch is swallowed, so the click ends quietly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace pdfconverter.Controls
{
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register(
                nameof(NavigateUri),
                typeof(Uri),
                typeof(HyperlinkButton),
                null);

        public HyperlinkButton()
        {
            // Points the style lookup at this type, so a theme style keyed on HyperlinkButton
            // supplies the template.
            DefaultStyleKey = typeof(HyperlinkButton);
            if (!IsPermissionGranted())
            {
                IsEnabled = false;
            }
        }

        public Uri NavigateUri
        {
            get { return GetValue(NavigateUriProperty) as Uri; }
            set { SetValue(NavigateUriProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            // A relative URI such as "docs/help.html" is ignored, because there is no base to
            // resolve it against.
            if (NavigateUri != null && NavigateUri.IsAbsoluteUri)
            {
                try
                {
                    // UseShellExecute hands the address to its registered handler, for example the
                    // default browser for http.
                    Process.Start(new ProcessStartInfo(NavigateUri.AbsoluteUri) { UseShellExecute = true });
                }
                catch (Win32Exception)
                {
                }
            }
        }

        private static bool IsPermissionGranted()
        {
            try
            {
                UIPermission permission = new UIPermission(UIPermissionWindow.AllWindows);
                permission.Demand();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
