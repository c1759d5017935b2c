using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RaldaLor.Controls
{
    /// <summary>
    /// Busy indicator: spins while IsActive is true
    /// </summary>
    public class ProgressRing : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(false, OnIsActiveChanged));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// The ellipse's only transform; the animation runs on its Angle.
        /// </summary>
        private readonly RotateTransform _rotate = new RotateTransform();

        public ProgressRing()
        {
            Width = Height = 24;
            Content = new Ellipse
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = _rotate
            };
            // Starts hidden to match the false default of IsActive.
            Visibility = Visibility.Collapsed;
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ring = (ProgressRing)d;
            if ((bool)e.NewValue)
            {
                ring.Visibility = Visibility.Visible;
                // One full turn per second, repeated until IsActive turns false.
                ring._rotate.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, new Duration(System.TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever });
            }
            else
            {
                // Passing null removes the running animation, so the rotation clock stops before
                // the ring is hidden.
                ring._rotate.BeginAnimation(RotateTransform.AngleProperty, null);
                ring.Visibility = Visibility.Collapsed;
            }
        }
    }
}
