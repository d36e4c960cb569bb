/*
 * Draws a ring-shaped gauge as two geometries: a filled band for the percentage in Value and a
 * band for the rest of the ring. They are stored in UsageSegment and UnusedSegment so the
 * control's style can bind and paint them. Changing Value runs UpdatePie, which copies Value into
 * AnimatedValue and redraws. Changing WidthOfSize or HeightOfSize redraws from the current
 * AnimatedValue. DrawGeometry takes the center from the two size properties and the radius from
 * the smaller half-size, capped by Radius, and turns AnimatedValue into degrees at 3.6 per
 * percent. LayoutSegment then builds each band between the outer radius and that radius minus
 * WidthOfGauge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VELTALIX.Exam.UserContrals
{
    /// <summary>
    /// Deriving from Button keeps the button behaviour, while the look comes from the default style
    /// that the static constructor ties to this type.
    /// </summary>
    public class RadialGauge : Button
    {
        #region Dependency properties

        /// <summary>
        /// 记录刻度总数,使其看起来像钟表上的小时刻度
        /// </summary>
        public static readonly DependencyProperty TipCountProperty = DependencyProperty.Register("TipCount", typeof(int), typeof(RadialGauge), new UIPropertyMetadata(0));

        /// <summary>
        /// 圆环半径
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(0.0));

        /// <summary>
        /// 记录当前的流量值
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(0.0, UpdatePie));

        /// <summary>
        /// 动态显示的值
        /// </summary>
        public static readonly DependencyProperty AnimatedValueProperty = DependencyProperty.Register("AnimatedValue", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(0.0));

        /// <summary>
        /// 记录展示的宽度
        /// </summary>
        public static readonly DependencyProperty WidthOfGaugeProperty = DependencyProperty.Register("WidthOfGauge", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(1.0));

        /// <summary>
        /// 记录进度长 半径
        /// </summary>
        public static readonly DependencyProperty WidthOfSizeProperty = DependencyProperty.Register("WidthOfSize", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(0.0, OnSizeChanged));

        /// <summary>
        /// 记录进度宽  半径
        /// </summary>
        public static readonly DependencyProperty HeightOfSizeProperty = DependencyProperty.Register("HeightOfSize", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(0.0, OnSizeChanged));

        /// <summary>
        /// 记录进度颜色
        /// </summary>
        public static readonly DependencyProperty UsageBrushProperty = DependencyProperty.Register("UsageBrush", typeof(Brush), typeof(RadialGauge), new UIPropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// 记录背景颜色
        /// </summary>
        public static readonly DependencyProperty UnusedBrushProperty = DependencyProperty.Register("UnusedBrush", typeof(Brush), typeof(RadialGauge), new UIPropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        /// <summary>
        /// 记录进度透明度
        /// </summary>
        public static readonly DependencyProperty UsageOpacityProperty = DependencyProperty.Register("UsageOpacity", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(1.0));

        /// <summary>
        /// 记录背景透明度
        /// </summary>
        public static readonly DependencyProperty UnusedOpacityProperty = DependencyProperty.Register("UnusedOpacity", typeof(double), typeof(RadialGauge), new UIPropertyMetadata(1.0));

        /// <summary>
        /// 记录进度样式
        /// </summary>
        public static readonly DependencyProperty UsageSegmentProperty = DependencyProperty.Register("UsageSegment", typeof(Geometry), typeof(RadialGauge), new UIPropertyMetadata(null));

        /// <summary>
        /// 记录背景样式
        /// </summary>
        public static readonly DependencyProperty UnusedSegmentProperty = DependencyProperty.Register("UnusedSegment", typeof(Geometry), typeof(RadialGauge), new UIPropertyMetadata(null));

        #endregion Dependency properties

        #region Getter & Setters

        /// <summary>
        /// 指刻度
        /// </summary>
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

        /// <summary>
        /// Gauge的半径
        /// </summary>
        public double Radius
        {
            get
            {
                return (double)GetValue(RadiusProperty);
            }
            set
            {
                // Radius works as an upper limit on the ring size; GetRadius never writes to it.
                SetValue(RadiusProperty, value);
            }
        }

        /// <summary>
        /// 流量值
        /// </summary>
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                // Setting Value runs the UpdatePie callback from the property metadata, and that
                // callback starts the redraw.
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// 动态变化值
        /// </summary>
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

        /// <summary>
        /// gauge的轨迹宽度
        /// </summary>
        public double WidthOfGauge
        {
            get
            {
                // WidthOfGauge has no change callback, so a new thickness appears only on the next
                // redraw caused by Value or by a size change.
                return (double)GetValue(WidthOfGaugeProperty);
            }
            set
            {
                SetValue(WidthOfGaugeProperty, value);
            }
        }

        /// <summary>
        /// 宽度
        /// </summary>
        public double WidthOfSize
        {
            get
            {
                return (double)GetValue(WidthOfSizeProperty);
            }
            set
            {
                // Both size properties share the OnSizeChanged callback, so every change redraws
                // at once with the current AnimatedValue.
                SetValue(WidthOfSizeProperty, value);
            }
        }

        /// <summary>
        /// 高度
        /// </summary>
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

        /// <summary>
        /// 用来画Gauge绘画
        /// </summary>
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

        /// <summary>
        /// 用来背景画绘画
        /// </summary>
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

        /// <summary>
        /// gauge的透明度
        /// </summary>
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

        /// <summary>
        /// 背景透明度
        /// </summary>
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

        /// <summary>
        /// 路径
        /// </summary>
        public Geometry UsageSegment
        {
            get
            {
                return (Geometry)GetValue(UsageSegmentProperty);
            }
            set
            {
                // DrawGeometry normally writes this property, so a geometry set from outside is
                // replaced on the next redraw.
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

        #endregion Getter & Setters
        #region DependsPropty CallBack

        /// <summary>
        /// The static metadata callback passes the change on to the gauge instance that owns the
        /// property, so each gauge redraws on its own.
        /// </summary>
        private static void UpdatePie(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadialGauge).UpdatePie();
        }

        /// <summary>
        /// Setting both sizes redraws twice. If Radius is unset, the first draw returns early while
        /// the other size is still zero.
        /// </summary>
        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RadialGauge).DrawGeometry();
        }
        #endregion
        static RadialGauge()
        {
            // This points the default style lookup at RadialGauge instead of Button, so the gauge
            // uses the style keyed by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadialGauge), new FrameworkPropertyMetadata(typeof(RadialGauge)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #region Fields

        /// <summary>
        /// This is a UI-thread timer that runs Tick. The constructor creates one for each gauge
        /// instance.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = null;
        private double _animationCounter;
        private double _animationStartValue;

        #endregion Fields

        /// <summary>
        /// 构造函数
        /// </summary>
        public RadialGauge()
        {
            _timer = new System.Windows.Threading.DispatcherTimer();
            // The 1 ms interval never takes effect, because UpdatePie sets 33.3 ms before it is
            // the only caller that starts the timer.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            _timer.Tick += new EventHandler(_timer_Tick);
            // Loaded runs UpdatePie again, which redraws only if AnimatedValue still differs from
            // Value.
            Loaded += new RoutedEventHandler(RadialGaugePiece_Loaded);
        }

        private void DrawGeometry()
        {
            // Any exception while drawing is caught and ignored, which leaves the previously
            // stored segments in place.
            try
            {
                // Without a positive Radius, both sizes must be positive or there is nothing to
                // draw. With a positive Radius, the sizes are not checked here.
                if (Radius <= 0)
                {
                    if (HeightOfSize <= 0)
                    {
                        return;
                    }
                    if (WidthOfSize <= 0)
                    {
                        return;
                    }
                }

                //中心点
                Point center = GetCenter();
                //角度
                double usageAngle = 3.6 * AnimatedValue;

                //半径
                double radius = GetRadius();

                bool isUsageLargeArc = usageAngle > 180;

                // 设置进度部分
                Geometry usageSegment = LayoutSegment(0, usageAngle, radius, center);
                // For a Value of 25, usageAngle is 90, so the usage band runs from the top round
                // to the right-hand side and the unused band covers 90 to 360 degrees.
                if (usageSegment != null)
                {
                    // A null result from LayoutSegment keeps the previous geometry instead of
                    // clearing it.
                    SetValue(UsageSegmentProperty, usageSegment);
                }
                // 设置剩余部分
                Geometry unusedSegment = LayoutSegment(usageAngle, 360, radius, center);
                // The unused band always ends at 360, which LayoutSegment reduces to 359.99 so
                // that its end point differs from its start point.
                if (unusedSegment != null)
                {
                    SetValue(UnusedSegmentProperty, unusedSegment);
                }
            }
            catch { }
        }

        /// <summary>
        /// 生成边框
        /// </summary>
        /// <param name="startAngle"></param>
        /// <param name="endAngle"></param>
        /// <param name="radius"></param>
        /// <param name="center"></param>
        /// <returns></returns>
        private Geometry LayoutSegment(double startAngle, double endAngle, double radius, Point center)
        {
            // Builds one closed figure: it starts at the outer point at startAngle, moves inward,
            // runs clockwise along the inner circle to endAngle, moves outward, and returns
            // counterclockwise along the outer circle. The result is null for angles above 360 or
            // on any exception.
            Geometry result = null;
            try
            {
                // Angles above 360 give no band. A Value above 100 makes both calls return null,
                // so the old drawing stays.
                if (startAngle > 360 || endAngle > 360)
                {
                    return null;
                }
                // An arc whose start and end points are the same draws nothing, so a span from 0
                // to 0 (Value 0) is widened to 0.01 degrees.
                if (startAngle == 0 && endAngle == 0)
                {
                    endAngle = 0.01;
                }
                // A full circle would end where it starts, so 360 is cut back to 359.99. At Value
                // 100 the usage band spans 0 to 359.99 and looks complete.
                if (endAngle >= 360)
                {
                    endAngle = 359.99;
                }
                // The band runs from radius minus WidthOfGauge out to radius: with radius 50 and
                // WidthOfGauge 10, the inner edge lies at 40.
                double innerRadius = radius - WidthOfGauge;

                // usageStart2 is the outer point at startAngle where the figure begins, usageEnd1
                // and usageEnd2 are the inner points at the two angles, and usageStart1 is the
                // outer point at endAngle.
                var usageStart2 = GetCircumferencePoint(startAngle, radius, center.X, center.Y);
                var usageEnd1 = GetCircumferencePoint(startAngle, innerRadius, center.X, center.Y);
                var usageEnd2 = GetCircumferencePoint(endAngle, innerRadius, center.X, center.Y);
                var usageStart1 = GetCircumferencePoint(endAngle, radius, center.X, center.Y);
                // Two points on a circle can be joined by a short arc or a long one, so IsLargeArc
                // picks the long arc for spans over 180 degrees. A span from 0 to 270 sets it to
                // true.
                bool isUsageLargeArc = Math.Abs(endAngle - startAngle) > 180;

                PathSegmentCollection bits = new PathSegmentCollection();

                // From the outer start point, the figure goes straight inward to the inner circle.
                bits.Add(new LineSegment() { Point = usageEnd1 });

                // The inner edge is drawn clockwise, which is the direction of increasing angle on
                // screen.
                bits.Add(new ArcSegment()
                {
                    Size = new Size(innerRadius, innerRadius),
                    Point = usageEnd2,
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = isUsageLargeArc
                });

                // The figure crosses back out to the outer circle at endAngle.
                bits.Add(new LineSegment() { Point = usageStart1 });

                // Running counterclockwise along the outer circle brings the figure back to its
                // start, which closes the band.
                bits.Add(new ArcSegment()
                {
                    Size = new Size(radius, radius),
                    Point = usageStart2,
                    SweepDirection = SweepDirection.Counterclockwise,
                    IsLargeArc = isUsageLargeArc
                });

                // Only the Path's Data is returned, so the stroke settings set here do not go
                // along with the geometry.
                Path p = new Path()
                {
                    StrokeLineJoin = PenLineJoin.Round,
                    Stroke = new SolidColorBrush() { Color = Colors.Black },
                    StrokeThickness = 0,
                    Data = new PathGeometry()
                    {
                        Figures = new PathFigureCollection
                        {
                            new PathFigure()
                            {
                                // IsClosed adds the last edge back to StartPoint, even though the
                                // outer arc already ends there.
                                IsClosed = true,
                                StartPoint = usageStart2,
                                Segments = bits
                            }
                        }
                    },
                };
                result = p.Data;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// 获取圆上的点
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="radius"></param>
        /// <param name="centerX"></param>
        /// <param name="centerY"></param>
        /// <returns></returns>
        private Point GetCircumferencePoint(double angle, double radius, double centerX, double centerY)
        {
            // Subtracting 90 puts zero degrees at the top, and because screen y grows downward,
            // larger angles turn clockwise. For angle 90, radius 50 and center (50,50), the angle
            // becomes 0 and the point is (100,50), on the right-hand side.
            angle -= 90;
            double radianAngle = (Math.PI / 180) * angle;
            double x = centerX + radius * Math.Cos(radianAngle);
            double y = centerY + radius * Math.Sin(radianAngle);
            return new Point(x, y);
        }

        /// <summary>
        /// load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadialGaugePiece_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdatePie();
        }

        /// <summary>
        /// 定时器事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _timer_Tick(object sender, EventArgs e)
        {
            Tick();
        }

        private void Tick()
        {
            // An infinite Value is skipped and the drawing stays as it was.
            if (Double.IsInfinity(Value))
                return;
            // AnimatedValue takes Value in a single step, so the ring jumps to the new percentage
            // instead of sweeping to it.
            AnimatedValue = Value;
            DrawGeometry();
            // UpdatePie calls Tick right after starting the timer, so this stop normally comes
            // before the timer's first tick.
            _timer.Stop();
        }

        private void UpdatePie()
        {
            // When the shown value already matches Value, nothing is redrawn.
            if (this.AnimatedValue != this.Value)
            {
                _animationCounter = 0;
                _animationStartValue = this.AnimatedValue;
                _timer.Interval = TimeSpan.FromMilliseconds(33.3);
                _timer.Start();
                Tick();
            }
        }

        /// <summary>
        /// 中心点
        /// </summary>
        /// <returns></returns>
        private Point GetCenter()
        {
            // The center is half of each size property, so the ring sits in a WidthOfSize by
            // HeightOfSize box that starts at the control's top-left corner.
            return new Point(WidthOfSize / 2, HeightOfSize / 2);
        }

        /// <summary>
        /// 得到半径
        /// </summary>
        /// <returns></returns>
        private double GetRadius()
        {
            double radius = 0;
            // The smaller half-size keeps the ring inside the box: a 200 by 120 box gives 60. A
            // positive Radius below that value wins; Radius itself is left as it was set, so the
            // ring grows again when the box does.
            if (HeightOfSize < WidthOfSize)
            {
                radius = (HeightOfSize / 2);
            }
            else
            {
                radius = (WidthOfSize / 2);
            }
            if (radius > Radius && Radius > 0)
            {
                radius = Radius;
            }
            return radius;
        }

    }
}
