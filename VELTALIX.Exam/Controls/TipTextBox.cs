/*
 * Extends TextBox with two dependency properties, TipText and Icon, both null by default. Because
 * they are dependency properties, XAML can set, bind and style them; the class adds no drawing of
 * its own.
 */
namespace VELTALIX.Exam.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    /// <summary>
    /// TipTextBox.
    /// </summary>
    public class TipTextBox : TextBox
    {
        public string TipText
        {
            get { return (string)GetValue(TipTextProperty); }
            set { SetValue(TipTextProperty, value); }
        }

        public static readonly DependencyProperty TipTextProperty =
            DependencyProperty.Register("TipText", typeof(string), typeof(TipTextBox), new UIPropertyMetadata(null));

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(TipTextBox),new PropertyMetadata(null));
    }
}
