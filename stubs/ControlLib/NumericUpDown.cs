// Stands in for the numeric up/down control of ControlLib, the third-party WPF control library the client was
// written against (no package of it exists). Same surface as the client uses: a whole-number Value and a
// ValueChanged event with (object, ControlLib.ValueChangedEventArgs).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ControlLib
{
    /// <summary>The client's handler reads the control's Value, not these arguments.</summary>
    public class ValueChangedEventArgs : EventArgs
    {
    }

    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

    /// <summary>A text box for a whole number with buttons (and the arrow keys) to step it by one.</summary>
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public NumericUpDown()
        {
            var buttons = new UniformGrid { Rows = 2, Width = 18 };
            buttons.Children.Add(StepButton("▲", 1));
            buttons.Children.Add(StepButton("▼", -1));
            DockPanel.SetDock(buttons, Dock.Right);

            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;

            textBox.LostFocus += (s, e) => CommitText();
            textBox.PreviewKeyDown += TextBoxPreviewKeyDown;
            ShowValue();
        }

        public event ValueChangedEventHandler ValueChanged;

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private RepeatButton StepButton(string text, int step)
        {
            var button = new RepeatButton { Content = text, FontSize = 7, Focusable = false };
            button.Click += (s, e) => Step(step);
            return button;
        }

        private void Step(int step)
        {
            CommitText();
            // long arithmetic: stepping past int.MaxValue must stop there, not wrap around
            Value = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)Value + step));
        }

        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up: Step(1); break;
                case Key.Down: Step(-1); break;
                case Key.Enter: CommitText(); break;
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>Takes a whole number typed into the box; anything else is replaced by the current value.</summary>
        private void CommitText()
        {
            if (int.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int typed))
            {
                Value = typed;
            }
            ShowValue();
        }

        private void ShowValue() => textBox.Text = Value.ToString(CultureInfo.CurrentCulture);

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            control.ShowValue();
            control.ValueChanged?.Invoke(control, new ValueChangedEventArgs());
        }
    }
}
