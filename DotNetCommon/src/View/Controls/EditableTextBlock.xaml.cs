/*
 * Shows text that can be switched into an edit box and back, and can report whether the shown text
 * is cut off. Entering edit mode saves the current text, and the edit box takes focus and selects
 * everything when it loads. Enter ends editing, Escape first restores the saved text, and losing
 * focus also ends editing; focus then goes to OwnerObject, or to this control when none is set.
 * When IsTrimmable is set at load, a SizeChanged handler keeps IsTextTrimmed current by comparing
 * the actual width with the unconstrained desired width. The listener on IsInEditMode is attached
 * on Loaded and detached on Unloaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DotNetCommon.View.Controls
{
    public partial class EditableTextBlock : UserControl
    {
        /// <summary>
        /// Descriptor used to listen for IsInEditMode changes that do not pass through the CLR
        /// setter.
        /// </summary>
        private DependencyPropertyDescriptor dpdescIsInEditModeProperty;

        public EditableTextBlock()
        {
            InitializeComponent();
            this.FocusVisualStyle = null;
            this.dpdescIsInEditModeProperty = DependencyPropertyDescriptor.FromProperty(IsInEditModeProperty, typeof(EditableTextBlock));
            this.Loaded += OnLoaded;
            this.Unloaded += this.OnUnloaded;
            
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // This detach pairs with the attach in OnLoaded; while attached, the descriptor's
            // change list holds a reference to this control.
            this.dpdescIsInEditModeProperty.RemoveValueChanged(this, this.OnIsInEditModeChanged);
        }

        /// <summary>
        /// Per-instance flag that stops OnLoaded, which runs again when the control is reloaded,
        /// from repeating the trimming setup.
        /// </summary>
        bool _isTrimmableEventHandlerSet = false;
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {

            this.dpdescIsInEditModeProperty.AddValueChanged(this, this.OnIsInEditModeChanged);

            if (IsTrimmable && !_isTrimmableEventHandlerSet)
            {
                // Registered for the EditableTextBlock class, so the static handler runs on size
                // changes of every instance. The false argument means events already marked
                // handled are skipped.
                EventManager.RegisterClassHandler(typeof(EditableTextBlock), EditableTextBlock.SizeChangedEvent, new SizeChangedEventHandler(OnTextBlockSizeChanged), false);
                _isTrimmableEventHandlerSet = true;
                this.TextTrimming = TextTrimming.CharacterEllipsis;
                // Computes the first value right away instead of waiting for the first size
                // change.
                OnTextBlockSizeChanged(this, null);
            }
        }

        #region TextProperty
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        #endregion TextProperty

        #region TextStyle
        public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register(
            "TextStyle", typeof(Style), typeof(EditableTextBlock), new PropertyMetadata(null));

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set
            {
                SetValue(TextStyleProperty, value);
            }
        }
        #endregion TextStyle

        #region TextWrapping
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
            "TextWrapping", typeof(TextWrapping), typeof(EditableTextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set
            {
                SetValue(TextWrappingProperty, value);
            }
        }
        #endregion TextWrapping

        #region IsEditable
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set
            {
                SetValue(IsEditableProperty, value);
            }
        }
        #endregion IsEditable

        #region IsInEditMode
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
            "IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        public bool IsInEditMode
        {
            // The stored value counts only while IsEditable is true. With IsEditable false, this
            // reads false even when true is stored.
            get { return IsEditable && (bool)GetValue(IsInEditModeProperty); }
            set
            {
                // When the control is not editable, the assignment is dropped entirely and the
                // stored value stays as it was.
                if (IsEditable)
                {
                    if (value)
                    {
                        _oldText = this.Text;
                    }
                    SetValue(IsInEditModeProperty, value);
                }
            }
        }
        #endregion IsInEditMode

        /// <summary>
        /// Bindings, styles and markup set IsInEditMode through SetValue and bypass the CLR setter,
        /// so this listener also saves the text. When the setter is used, the text is saved twice
        /// with the same value.
        /// </summary>
        public void OnIsInEditModeChanged(object obj, System.EventArgs e)
        {
            if (IsEditable && IsInEditMode)
            {
                _oldText = this.Text;
            }
        }

        #region Owner
        public static readonly DependencyProperty OwnerObjectProperty =
            DependencyProperty.Register(
            "OwnerObject", typeof(FrameworkElement), typeof(EditableTextBlock));

        /// <summary>
        /// Element that receives focus after editing ends. With none set, focus returns to this
        /// control.
        /// </summary>
        public FrameworkElement OwnerObject
        {
            get
            {
                return (FrameworkElement)GetValue(OwnerObjectProperty);
            }

            set
            {
                SetValue(OwnerObjectProperty, value);
            }
        }
        #endregion Owner

        #region FormattedString
        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register(
           "TextFormat", typeof(string), typeof(EditableTextBlock), new PropertyMetadata("{0}"));

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set
            {
                // An empty format becomes "{0}", so FormattedText shows the bare text. This
                // applies only through this setter, not through bindings or styles.
                if (value == "")
                {
                    value = "{0}";
                }
                SetValue(TextFormatProperty, value);
            }
        }
        #endregion FormattedString

        public string FormattedText
        {
            // Example: TextFormat "Name: {0}" with Text "abc" gives "Name: abc". A format whose
            // braces do not form valid placeholders makes String.Format throw. This plain property
            // raises no change notification.
            get { return System.String.Format(TextFormat, Text); }
        }

        /// <summary>
        /// Making the box focusable, focusing it and selecting all its text lets the first
        /// keystroke replace the old text.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Focusable = true;
            var tb = (sender as TextBox);
            tb.Focus();
            tb.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (sender as TextBox);
            // Leaving the box by any route ends editing with whatever text the box holds. The box
            // is then made non-focusable until the next edit.
            IsInEditMode = false;
            tb.Focusable = false;
            if (OwnerObject != null)
            {
                this.OwnerObject.Focus();
                Keyboard.Focus(OwnerObject);
            }
            else
                this.Focus();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.IsInEditMode = false;
                // Marked handled so the Enter key does not also reach ancestors.
                e.Handled = true;
                if (OwnerObject != null)
                {
                    OwnerObject.Focus();
                }
                else
                    this.Focus();
                return;
            }

            if (e.Key == Key.Escape)
            {
                // Escape cancels: the edit box gets back the text saved when editing began, so the
                // focus change that ends editing commits nothing new.
                (sender as TextBox).Text = _oldText;
                this.IsInEditMode = false;
                if (OwnerObject != null)
                {
                    OwnerObject.Focus();
                }
                else
                    this.Focus();
                return;
            }
        }


        private string _oldText;

        #region TextFormatProperties
        /*
         * http://www.cyberforum.ru/wpf-silverlight/thread630946.html
         */
        public bool IsTrimmable
        {
            get { return (bool)GetValue(IsTrimmableProperty); }
            set { SetValue(IsTrimmableProperty, value); }
        }
        public static readonly DependencyProperty IsTrimmableProperty =
          DependencyProperty.Register("IsTrimmable", typeof(bool),
          typeof(EditableTextBlock), new PropertyMetadata(false));



        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }
        // Using a DependencyProperty as the backing store for TextTrimming.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(EditableTextBlock), new PropertyMetadata(
                 TextTrimming.None));

        public bool IsTextTrimmed
        {
            get { return (bool)GetValue(IsTextTrimmedProperty); }
            set { SetValue(IsTextTrimmedProperty, value); }
        }
        public static readonly DependencyProperty IsTextTrimmedProperty =
            DependencyProperty.Register("IsTextTrimmed", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        public bool IsTextBold
        {
            get { return (bool)GetValue(IsTextBoldProperty); }
            set { SetValue(IsTextBoldProperty, value); }
        }

        public static readonly DependencyProperty IsTextBoldProperty =
            DependencyProperty.Register("IsTextBold", typeof(bool),
            typeof(EditableTextBlock), new PropertyMetadata(false));

        private static bool CalculateIsTextTrimmed(FrameworkElement textBlock)
        {
            double actualWidth = textBlock.ActualWidth;
            // Measuring with an unbounded size gives the width the content wants untrimmed. The
            // width laid out before this call is kept for the comparison.
            textBlock.Measure(new Size(Double.MaxValue, Double.MaxValue));
            double controlDesiredWidth = textBlock.DesiredSize.Width;

            // Example: laid out 80 wide but wanting 120, the text counts as trimmed and this
            // returns true.
            return actualWidth < controlDesiredWidth;
        }

        public static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var textBlock = sender as EditableTextBlock;
            if (textBlock == null) return;
            textBlock.IsTextTrimmed =  CalculateIsTextTrimmed(textBlock);
        }
        #endregion TextFormatProperties

        private void EditTextBox_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Marking mouse moves and presses inside the edit box as handled keeps ancestors that
            // skip handled events from acting on them.
            e.Handled = true;
        }

        private void EditTextBox_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
