/*
 * Provides a WPF control that draws nothing in code. The static constructor makes WPF look for a
 * style keyed by this type, and the control only holds dependency properties for that style to
 * bind: two images, two doubles and IsActive. Changing IsActive runs a static callback that moves
 * the control into the Active or Inactive visual state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cleaner.Controls
{
    public class ImageProgress : Control
    {
        /// <summary>
        /// Defaults to true. WPF does not raise the change callback for a default value, so no
        /// visual state is set until IsActive first changes.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool),
                typeof(ImageProgress), new PropertyMetadata(true, OnIsActivePropertyChanged));


        public static readonly DependencyProperty RotateXProperty =
            DependencyProperty.Register("RotateX", typeof(double), typeof(ImageProgress));

        public static readonly DependencyProperty RotateYProperty =
            DependencyProperty.Register("RotateY", typeof(double), typeof(ImageProgress));


        public static readonly DependencyProperty RotateImageProperty = DependencyProperty.Register("RotateImage", typeof(ImageSource), typeof(ImageProgress));

        public static readonly DependencyProperty CenterImageProperty = DependencyProperty.Register("CenterImage", typeof(ImageSource), typeof(ImageProgress));

        static ImageProgress()
        {
            // Without this override the control keeps the Control base style key and does not pick
            // up a style keyed to ImageProgress.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ImageProgress), new FrameworkPropertyMetadata(typeof(ImageProgress)));
        }

        private void UpdateIsActiveState(bool force = false)
        {
            // Transitions are requested, so any VisualTransition in the template plays. If the
            // template lacks the named state, GoToState returns false and nothing changes.
            if (this.IsActive) VisualStateManager.GoToState(this, "Active", true);
            else VisualStateManager.GoToState(this, "Inactive", true);
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public double RotateY
        {
            get { return (double)GetValue(RotateYProperty); }
            set { SetValue(RotateYProperty, value); }
        }

        public double RotateX
        {
            get { return (double)GetValue(RotateXProperty); }
            set { SetValue(RotateXProperty, value); }
        }

        public ImageSource RotateImage
        {
            get { return (ImageSource)GetValue(RotateImageProperty); }
            set { SetValue(RotateImageProperty, value); }
        }
        public ImageSource CenterImage
        {
            get { return (ImageSource)GetValue(CenterImageProperty); }
            set { SetValue(CenterImageProperty, value); }
        }

        #region property changed callback 

        private static void OnIsActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so the instance is recovered
            // from d. The as-cast and null check skip any other object type.
            var self = d as ImageProgress;
            if (self != null) self.UpdateIsActiveState();
        }
        #endregion
    }
}
