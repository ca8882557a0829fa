using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace TALRIVO.Collector.Desktop
{
    // Indicates that something is in progress. The curve is an animated stroke rather than a
    // rotating icon: a rotating outline reads as decoration, while a partial colored arc on a
    // neutral track reads unmistakably as "working". Motionless when the OS asks for reduced motion,
    // so the indication degrades to a static state instead of disappearing.
    internal sealed class ActivitySpinner : Control
    {
        private static readonly Geometry Arc = Geometry.Parse("M9,2 A7,7 0 1 1 2,9");
        private readonly RotateTransform _rotation = new RotateTransform();
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };

        public ActivitySpinner()
        {
            // Rotation pivots on the control's center, which matches the 9,9 center of the track
            // only when the control is sized 18 by 18.
            RenderTransformOrigin = RelativePoint.Center;
            RenderTransform = _rotation;
            _timer.Tick += (_, _) =>
            {
                // Tick keeps running while hidden or in reduced motion and only skips the update,
                // so the angle picks up again without restarting the timer. Angle is derived from
                // the clock: 1200 ms per turn, 0.3 degrees per ms, e.g. 600 ms in gives 180.
                if (IsEffectivelyVisible && !CollectorMotion.Reduced) _rotation.Angle = (Environment.TickCount64 % 1200) * 0.3;
            };
            // The timer runs only while attached, so a detached spinner costs no ticks.
            AttachedToVisualTree += (_, _) => _timer.Start();
            DetachedFromVisualTree += (_, _) => _timer.Stop();
        }

        public override void Render(DrawingContext context)
        {
            context.DrawEllipse(null, new Pen(new SolidColorBrush(Color.Parse("#40555555")), 2), new Point(9, 9), 7, 7);
            context.DrawGeometry(null, new Pen(new SolidColorBrush(Color.Parse("#245C49")), 2), Arc);
        }
    }
}
