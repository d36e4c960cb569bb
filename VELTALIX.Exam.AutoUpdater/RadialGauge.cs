/*
 * Draws a ring-shaped progress gauge for a percentage held in Value. Setting Value calls
 * UpdatePie. UpdatePie starts a DispatcherTimer and calls Tick straight away. Tick copies Value
 * into AnimatedValue, redraws and stops the timer, so the ring moves to the new value in a single
 * step. Changing WidthOfSize or HeightOfSize also redraws. DrawGeometry maps AnimatedValue to an
 * angle, works out the centre and radius, and builds two ring segments, the used part and the
 * remainder, which it stores in the UsageSegment and UnusedSegment dependency properties.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace VELTALIX.Exam.AutoUpdater
{
    /// <summary>
    /// Drawing happens only through the Value, WidthOfSize and HeightOfSize callbacks and the
    /// Loaded event; changing Radius or WidthOfGauge has no callback, so the geometry is rebuilt
    /// only at the next Value or size change.
    /// </summary>
    public class RadialGauge : Button
    {
        public static readonly DependencyProperty TipCountProperty
            = DependencyProperty.Register("TipCount", typeof(int), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 0));

        /// <summary>
        /// Upper limit on the drawn radius; 0 or less means no limit, and the radius then comes
        /// from half the smaller size.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty
            = DependencyProperty.Register("Radius", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 0.0));

        /// <summary>
        /// Percentage to show, expected 0 to 100; every change goes through UpdatePie.
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 0.0, UpdatePie));

        /// <summary>
        /// The value the geometry is actually drawn from; DrawGeometry caps it at 100.
        /// </summary>
        public static readonly DependencyProperty AnimatedValueProperty
            = DependencyProperty.Register("AnimatedValue", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 0.0));

        /// <summary>
        /// Ring thickness; the inner radius is the outer radius minus this, floored at 0, so a
        /// thickness at or above the radius gives a solid pie.
        /// </summary>
        public static readonly DependencyProperty WidthOfGaugeProperty
            = DependencyProperty.Register("WidthOfGauge", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 1.0));

        /// <summary>
        /// Layout width used for the centre and radius; a change redraws immediately.
        /// </summary>
        public static readonly DependencyProperty WidthOfSizeProperty
            = DependencyProperty.Register("WidthOfSize", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 0.0, OnSizeChanged));

        /// <summary>
        /// Layout height used for the centre and radius; a change redraws immediately.
        /// </summary>
        public static readonly DependencyProperty HeightOfSizeProperty
            = DependencyProperty.Register("HeightOfSize", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 0.0, OnSizeChanged));

        public static readonly DependencyProperty UsageBrushProperty
            = DependencyProperty.Register("UsageBrush", typeof(Brush), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty UnusedBrushProperty
            = DependencyProperty.Register("UnusedBrush", typeof(Brush), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: new SolidColorBrush(Colors.LightGray)));

        public static readonly DependencyProperty UsageOpacityProperty
            = DependencyProperty.Register("UsageOpacity", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 1.0));

        public static readonly DependencyProperty UnusedOpacityProperty
            = DependencyProperty.Register("UnusedOpacity", typeof(double), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: 1.0));

        /// <summary>
        /// Computed output: the ring segment from 0 up to the current angle, rebuilt by
        /// DrawGeometry.
        /// </summary>
        public static readonly DependencyProperty UsageSegmentProperty
            = DependencyProperty.Register("UsageSegment", typeof(Geometry), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: null));

        /// <summary>
        /// Computed output: the ring segment from the current angle to the full circle, rebuilt by
        /// DrawGeometry.
        /// </summary>
        public static readonly DependencyProperty UnusedSegmentProperty
            = DependencyProperty.Register("UnusedSegment", typeof(Geometry), typeof(RadialGauge),
                new UIPropertyMetadata(defaultValue: null));

        public int TipCount
        {
            get
            {
                return (int)GetValue(TipCountProperty);
            }

            set
            {
                SetValue(TipCountProperty, value);
            }
        }

        public double Radius
        {
            get
            {
                return (double)GetValue(RadiusProperty);
            }

            set
            {
                SetValue(RadiusProperty, value);
            }
        }

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public double AnimatedValue
        {
            get
            {
                return (double)GetValue(AnimatedValueProperty);
            }

            set
            {
                SetValue(AnimatedValueProperty, value);
            }
        }

        public double WidthOfGauge
        {
            get
            {
                return (double)GetValue(WidthOfGaugeProperty);
            }

            set
            {
                SetValue(WidthOfGaugeProperty, value);
            }
        }

        public double WidthOfSize
        {
            get
            {
                return (double)GetValue(WidthOfSizeProperty);
            }

            set
            {
                SetValue(WidthOfSizeProperty, value);
            }
        }

        public double HeightOfSize
        {
            get
            {
                return (double)GetValue(HeightOfSizeProperty);
            }

            set
            {
                SetValue(HeightOfSizeProperty, value);
            }
        }

        public Brush UsageBrush
        {
            get
            {
                return (Brush)GetValue(UsageBrushProperty);
            }

            set
            {
                SetValue(UsageBrushProperty, value);
            }
        }

        public Brush UnusedBrush
        {
            get
            {
                return (Brush)GetValue(UnusedBrushProperty);
            }

            set
            {
                SetValue(UnusedBrushProperty, value);
            }
        }

        public double UsageOpacity
        {
            get
            {
                return (double)GetValue(UsageOpacityProperty);
            }

            set
            {
                SetValue(UsageOpacityProperty, value);
            }
        }

        public double UnusedOpacity
        {
            get
            {
                return (double)GetValue(UnusedOpacityProperty);
            }

            set
            {
                SetValue(UnusedOpacityProperty, value);
            }
        }

        public Geometry UsageSegment
        {
            get
            {
                return (Geometry)GetValue(UsageSegmentProperty);
            }

            set
            {
                SetValue(UsageSegmentProperty, value);
            }
        }

        public Geometry UnusedSegment
        {
            get
            {
                return (Geometry)GetValue(UnusedSegmentProperty);
            }

            set
            {
                SetValue(UnusedSegmentProperty, value);
            }
        }

        /// <summary>
        /// Static change callback; the instance that changed is passed as d, and the call is
        /// forwarded to the instance method of the same name.
        /// </summary>
        private static void UpdatePie(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadialGauge).UpdatePie();
        }

        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadialGauge).DrawGeometry();
        }

        /// <summary>
        /// 计时器，用于控制动画
        /// </summary>
        private DispatcherTimer _timer = null;

        /// <summary>
        /// 动画计数器
        /// </summary>
        private double _animationCounter;

        /// <summary>
        /// 动画开始位置
        /// </summary>
        private double _animationStartValue;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RadialGauge()
        {
            // The 1 ms interval set here is replaced with 33.3 ms in UpdatePie before the timer is
            // started.
            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            _timer.Tick += new EventHandler(_timer_Tick);

            // On Loaded, UpdatePie draws any Value that was set before the control was loaded.
            Loaded += RadialGaugePiece_Loaded;
        }

        static RadialGauge()
        {
            // Makes WPF look up a default style keyed by this type; the assembly's ThemeInfo
            // places generic resources in this assembly.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadialGauge), new FrameworkPropertyMetadata(typeof(RadialGauge)));

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// 绘制一个几何图形
        /// </summary>
        private void DrawGeometry()
        {
            try
            {
                // If we don't have at least one of these, layout cannot really proceed.
                if (Radius <= 0 &&
                    (HeightOfSize <= 0 || WidthOfSize <= 0))
                {
                    // Drawing needs either a positive Radius or both sizes positive.
                    return;
                }

                // The centre is half of each size; AnimatedValue is treated as a percentage and
                // mapped to degrees at 3.6 per point, so 25 gives 90° and anything above 100 is
                // capped at 360°.
                Point center = GetCenter();
                // Calculate Angles
                double angledValue = 3.6 * Math.Min(AnimatedValue, 100);

                // 获取对应的半径
                double radius = GetRadius();

                bool isLargeArc = angledValue > 180; //If arc is Greater than 180
                // Used part runs clockwise from the top to the value's angle, e.g. 0° to 90° for
                // 25%.
                Geometry usageRegion = LayoutSegment(0, angledValue, radius, center);
                // If LayoutSegment returns null, the previously stored geometry is left in place.
                if (usageRegion != null)
                {
                    SetValue(UsageSegmentProperty, usageRegion);
                }

                // Remainder runs from the value's angle to 360°, which LayoutSegment trims to
                // 359.99°.
                Geometry unusedRegion = LayoutSegment(angledValue, 360, radius, center);
                if (unusedRegion != null)
                {
                    SetValue(UnusedSegmentProperty, unusedRegion);
                }
            }
            catch
            {

            }
        }

        #region 各类方法
        /// <summary>
        /// 制定每个部分的轮廓
        /// </summary>
        /// <param name="startAngle">起始点</param>
        /// <param name="endAngle">结束点</param>
        /// <param name="radius">半径</param>
        /// <param name="center">中心点坐标</param>
        /// <returns></returns>
        private Geometry LayoutSegment(double startAngle, double endAngle, double radius, Point center)
        {
            // Angles beyond a full turn produce no geometry.
            if (startAngle > 360 || endAngle > 360)
            {
                return null;
            }

            if (startAngle == 0 && endAngle == 0)
            {
                // A 0–0 span is widened to 0.01° so the two ends of the figure are distinct
                // points, e.g. the used part at Value 0.
                endAngle = 0.01;
            }

            if (endAngle >= 360)
            {
                // An ArcSegment whose start and end points coincide draws nothing, so a full turn
                // is trimmed to 359.99° to still render an almost closed ring.
                endAngle = 359.99;
            }

            // Floored at 0 so a thickness larger than the radius cannot give a negative inner
            // radius.
            double innerRadius = Math.Max(radius - WidthOfGauge, 0);

            // The four corners of the ring segment: outer and inner points at the start angle, and
            // inner and outer points at the end angle.
            Point fromArc = GetCircumferencePoint(startAngle, radius, center.X, center.Y);
            Point fromLine = GetCircumferencePoint(startAngle, innerRadius, center.X, center.Y);
            Point toLine = GetCircumferencePoint(endAngle, innerRadius, center.X, center.Y);
            Point toArc = GetCircumferencePoint(endAngle, radius, center.X, center.Y);
            Size arcSize = new Size(radius, radius);
            Size arcInnerSize = new Size(innerRadius, innerRadius);

            // ArcSegment otherwise takes the shorter arc between its two points, so spans over
            // 180° must set IsLargeArc, e.g. 0° to 270° gives true.
            bool isLargeArc = Math.Abs(endAngle - startAngle) > 180;

            try
            {
                PathSegmentCollection segments = new PathSegmentCollection();

                // Figure path: it starts at the outer start point, runs a line inward, follows the
                // inner arc clockwise to the end angle, runs a line outward, and returns along the
                // outer arc counterclockwise; IsClosed then closes the shape.
                segments.Add(new LineSegment()
                {
                    Point = fromLine
                });

                segments.Add(new ArcSegment()
                {
                    Size = arcInnerSize,
                    Point = toLine,
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = isLargeArc
                });

                segments.Add(new LineSegment()
                {
                    Point = toArc
                });

                segments.Add(new ArcSegment()
                {
                    Size = arcSize,
                    Point = fromArc,
                    SweepDirection = SweepDirection.Counterclockwise,
                    IsLargeArc = isLargeArc
                });

                // The Path only carries the geometry; its stroke settings are not returned, only
                // Data is.
                var RadialPieLayout = new Path()
                {
                    StrokeLineJoin = PenLineJoin.Round,
                    Stroke = new SolidColorBrush() { Color = Colors.Black },
                    StrokeThickness = 0,
                    Data = new PathGeometry()
                    {
                        Figures = new PathFigureCollection()
                        {
                            new PathFigure()
                            {
                                IsClosed = true,
                                StartPoint = fromArc,
                                Segments = segments
                            }
                        }
                    }
                };

                return RadialPieLayout.Data;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// 根据点确定圆的坐标
        /// </summary>
        /// <param name="angle">转动的角度</param>
        /// <param name="radius">半径</param>
        /// <param name="centerX">中心点位置X</param>
        /// <param name="centerY">中心点位置Y</param>
        /// <returns></returns>
        private Point GetCircumferencePoint(double angle, double radius, double centerX, double centerY)
        {
            // Shifting by -90° puts 0° at the top; because screen y grows downward, larger angles
            // move clockwise. For example, angle 0, radius 10 and centre (50,50) give (50,40).
            angle -= 90;
            // Convert to radians, then plot a point coordinate 
            double radian = (Math.PI / 180.0) * angle;
            double xPoint = centerX + (radius * Math.Cos(radian));
            double yPoint = centerY + (radius * Math.Sin(radian));
            return new Point(xPoint, yPoint);
        }
        #endregion

        #region 动画相关
        /// <summary>
        /// 首次载入
        /// </summary>
        private void RadialGaugePiece_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws the initial state once the control is loaded.
            UpdatePie();
        }
        /// <summary>
        /// 计时器计时
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            Tick();
        }

        /// <summary>
        /// 动画控制主体
        /// </summary>
        private void Tick()
        {
            // An infinite Value is not drawn and the timer is not stopped, so each tick checks
            // again.
            if (double.IsInfinity(Value))
            {
                return;
            }

            // The drawn value is set straight to the target, so a single tick finishes the change
            // and stops the timer.
            AnimatedValue = Value;
            // This stops animation!
            DrawGeometry();
            _timer.Stop();
        }
        #endregion

        #region 其他
        /// <summary>
        /// 更新动画
        /// </summary>
        private void UpdatePie()
        {
            // Nothing is redrawn when the drawn value already matches, e.g. on Loaded with both at
            // 0; the segments then stay unset until Value or a size changes.
            if (AnimatedValue != Value)
            {
                _animationCounter = 0;
                _animationStartValue = AnimatedValue;
                _timer.Interval = TimeSpan.FromMilliseconds(33.3);
                _timer.Start();
                // Calling Tick synchronously redraws at once; the timer only keeps running when
                // Tick returns early.
                Tick();
            }
        }
        /// <summary>
        /// 获取控件中心点
        /// </summary>
        /// <returns></returns>
        private Point GetCenter()
        {
            // The centre comes from the WidthOfSize and HeightOfSize properties, not from the
            // control's actual layout size.
            return new Point(WidthOfSize / 2, HeightOfSize / 2);
        }

        /// <summary>
        /// 获取正确的半径
        /// </summary>
        /// <returns></returns>
        private double GetRadius()
        {
            double radius;

            // Half of the smaller dimension, capped by a positive Radius: with 200 by 120 the
            // radius is 60, and with Radius 50 it becomes 50.
            if (HeightOfSize < WidthOfSize)
            {
                radius = HeightOfSize / 2;
            }
            else
            {
                radius = WidthOfSize / 2;
            }

            if (radius > Radius && Radius > 0)
            {
                radius = Radius;
            }

            return radius;
        }
        #endregion
    }
}
