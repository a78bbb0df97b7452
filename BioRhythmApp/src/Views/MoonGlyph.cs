/*
 * Draws a moon-phase disk in which PhaseAngle, in radians, sets how much of the disk is lit and on
 * which side, and Pulse sets the outline's opacity. Render paints a dark gradient disk, then a
 * full lit disk, nothing, or a lit shape built from an outer half-circle and an inner elliptical
 * arc clipped to the disk. The outline is drawn last. LitBrush supplies the lit gradient, with its
 * focus moved toward the lit side.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;

namespace BioRhythmApp.Views
{
    public sealed class MoonGlyph : Control
    {
        public static readonly StyledProperty<double> PhaseAngleProperty =
            AvaloniaProperty.Register<MoonGlyph, double>(nameof(PhaseAngle), 0.0);

        public static readonly StyledProperty<double> PulseProperty =
            AvaloniaProperty.Register<MoonGlyph, double>(nameof(Pulse), 0.0);

        static MoonGlyph()
        {
            // A change of either property repaints the control.
            AffectsRender<MoonGlyph>(PhaseAngleProperty, PulseProperty);
        }

        public double PhaseAngle
        {
            get => GetValue(PhaseAngleProperty);
            set => SetValue(PhaseAngleProperty, value);
        }

        public double Pulse
        {
            get => GetValue(PulseProperty);
            set => SetValue(PulseProperty, value);
        }

        public override void Render(DrawingContext ctx)
        {
            // Local coordinates: drawing starts at 0,0 wherever the control sits in its parent.
            var bounds = new Rect(Bounds.Size);

            // круг по максимальному вписанному в контрол
            double r = Math.Max(1.0, Math.Min(bounds.Width, bounds.Height) / 2.0 - 1.0);
            // The radius is half the smaller side minus 1 px, at least 1: a 40×30 control gives r
            // = 14.
            var center = bounds.Center;

            // «ночная» сторона - radial-градиент
            var baseBrush = new RadialGradientBrush
            {
                GradientStops = new GradientStops
            {
                new GradientStop(Color.FromRgb(22, 22, 22), 0.0),
                new GradientStop(Color.FromRgb(28, 28, 28), 0.6),
                new GradientStop(Color.FromRgb(16, 16, 16), 1.0)
            }
            };
            ctx.DrawGeometry(baseBrush, null, new EllipseGeometry(new Rect(center.X - r, center.Y - r, 2 * r, 2 * r)));

            // нормализация угла в [0..2π]
            double phase = PhaseAngle % (2 * Math.PI);
            // Wraps the angle into [0, 2π); for example, −π/2 becomes 3π/2.
            if (phase < 0) phase += 2 * Math.PI;

            var cos = Math.Cos(phase);
            // illum is the lit fraction: 0 at phase 0, 0.5 at π/2 and 1 at π.
            var illum = 0.5 * (1 - cos);

            // растущая луна - фаза до 180 градусов
            bool waxing = phase < Math.PI;

            // Phases within 0.004 of full or new skip the arc path entirely.
            if (illum >= 0.996)
            {
                // полная
                ctx.DrawGeometry(LitBrush(waxing), null, new EllipseGeometry(new Rect(center.X - r, center.Y - r, 2 * r, 2 * r)));
            }
            else if (illum <= 0.004)
            {
                // новая - ничего не заливаем
            }
            else
            {
                // rx is the terminator's horizontal half-width: phase π/3 gives cos 0.5, illum
                // 0.25 and rx = r/2.
                double rx = Math.Abs(Math.Cos(phase)) * r;
                // The outer arc runs from top to bottom along one half of the disk; in Avalonia's
                // y-down coordinates a clockwise sweep takes the right half when waxing, and a
                // counter-clockwise sweep takes the left half when waning.
                var outerSweep = waxing ? SweepDirection.Clockwise : SweepDirection.CounterClockwise;

                // при освещённости больше 0.5 внутренняя дуга идёт как outerSweep,
                // иначе - в противоположную сторону
                var innerSweep = illum > 0.5
                    ? outerSweep
                    : (outerSweep == SweepDirection.Clockwise ? SweepDirection.CounterClockwise : SweepDirection.Clockwise);

                var sg = new StreamGeometry();
                using (var gc = sg.Open())
                {
                    var start = new Point(center.X, center.Y - r);
                    var end = new Point(center.X, center.Y + r);

                    gc.BeginFigure(start, isFilled: true);
                    gc.ArcTo(end, size: new Size(r, r), rotationAngle: 0, isLargeArc: false, outerSweep);
                    // The inner arc returns to the top: with the same sweep it bulges across the
                    // dark half and gives a gibbous shape, and with the opposite sweep it stays
                    // inside the lit half and gives a crescent.
                    gc.ArcTo(start, size: new Size(rx, r), rotationAngle: 0, isLargeArc: false, innerSweep);
                    gc.EndFigure(isClosed: true);
                }

                // клипуем освещённую область кругом и заливаем
                var clipRect = new RoundedRect(new Rect(center.X - r, center.Y - r, 2 * r, 2 * r), r);
                // A RoundedRect with corner radius r is the disk itself, so the lit path cannot
                // paint outside the circle.
                using (ctx.PushClip(clipRect))
                {
                    ctx.DrawGeometry(LitBrush(waxing), null, sg);
                }
            }

            // обводка
            var outline = new Pen(new SolidColorBrush(Color.FromArgb((byte)(80 + 120 * Pulse), 0, 170, 255), 1.0), 1.0);
            // Outline alpha is 80 + 120·Pulse, so Pulse 0 gives 80 and Pulse 1 gives 200, while
            // the colour stays fixed.
            ctx.DrawGeometry(null, outline, new EllipseGeometry(new Rect(center.X - r, center.Y - r, 2 * r, 2 * r)));
        }

        // белая заливка луны через градиент
        private static IBrush LitBrush(bool waxing)
        {
            // фокус сдвигаем - больше освещения по краю
            var brush = new RadialGradientBrush
            {
                Center = new RelativePoint(waxing ? 0.62 : 0.38, 0.42, RelativeUnit.Relative),
                GradientOrigin = new RelativePoint(waxing ? 0.66 : 0.34, 0.36, RelativeUnit.Relative),
                RadiusX = new RelativeScalar(0.95, RelativeUnit.Relative),
                RadiusY = new RelativeScalar(0.95, RelativeUnit.Relative)
            };

            // центр ярче, но контраст слабее
            brush.GradientStops = new GradientStops
            {
                new GradientStop(Avalonia.Media.Colors.White, 0.0),
                new GradientStop(Color.FromRgb(228, 244, 255), 0.5),
                new GradientStop(Color.FromRgb(174, 220, 255), 1.0),
            };

            // A new brush is built on each call, and the waxing flag mirrors its centre and origin
            // about the middle so the brightest area follows the lit side.
            return brush;
        }
    }
}
