/*
 * Stand-in for the PixelLab.Wpf.Transitions library, which is not available here. The presenter
 * shows its new content with a short opacity fade whatever Transition is set; Transition carries
 * no effect of its own and only exists so that XAML can list instances and name them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PixelLab.Wpf.Transitions
{
    /// <summary>
    /// 特效名称
    /// </summary>
    public enum TransitionName
    {
        Fade,
        FadeAndGrow,
        FadeAndBlur,
        Translate,
        Rotate,
        Explosion
    }

    /// <summary>
    /// 切换特效
    /// </summary>
    public class Transition : DependencyObject
    {
    }

    /// <summary>
    /// 带切换特效的内容控件
    /// </summary>
    public class TransitionPresenter : ContentControl
    {
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionPresenter));

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)));
        }
    }
}
