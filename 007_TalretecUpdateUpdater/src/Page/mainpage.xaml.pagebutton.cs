/*
 * Defines the button type the main page uses: a Button with extra dependency properties for an
 * icon name, text, text and fill brushes, its own border brush and an integer ButtonID code. Its
 * default style is looked up by this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Talretec.Update.Control;


namespace Talretec.Update.Updater.Page
{
    public class PageButton : Button
    {
        // Fields

        public static DependencyProperty ButtonIconProperty;
        public static DependencyProperty ButtonTextProperty;
        public static DependencyProperty ButtonTextColorProperty;
        public static DependencyProperty ButtonColorProperty;
        public static DependencyProperty BorderBrushProperty;
        public static DependencyProperty ButtonIDProperty;


        // Constructors

        static PageButton()
        {
            ButtonIconProperty = DependencyProperty.Register("ButtonIcon", typeof(string), typeof(PageButton));
            ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(PageButton));
            ButtonTextColorProperty = DependencyProperty.Register("ButtonTextColor", typeof(Brush), typeof(PageButton));
            ButtonColorProperty = DependencyProperty.Register("ButtonColor", typeof(Brush), typeof(PageButton));
            // Registers a separate property named BorderBrush owned by PageButton. Together with
            // the new property below, it hides Control.BorderBrush, so code writing through a
            // PageButton reference sets this property, not the inherited one.
            BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(PageButton));
            // Registered without metadata, so an unset ButtonID reads as 0, which MainPage treats
            // as no button.
            ButtonIDProperty = DependencyProperty.Register("ButtonID", typeof(int), typeof(PageButton));

            // Makes WPF look up the default style keyed by typeof(PageButton) instead of Button's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageButton), new FrameworkPropertyMetadata(typeof(PageButton)));
        }


        // Properties

        public string ButtonIcon
        {
            get { return (string)GetValue(ButtonIconProperty); }
            set { SetValue(ButtonIconProperty, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public Brush ButtonTextColor
        {
            get { return (Brush)GetValue(ButtonTextColorProperty); }
            set { SetValue(ButtonTextColorProperty, value); }
        }

        public Brush ButtonColor
        {
            get { return (Brush)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }

        public new Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public int ButtonID
        {
            get { return (int)GetValue(ButtonIDProperty); }
            set { SetValue(ButtonIDProperty, value); }
        }
    }
}
