using System;
using System.Windows.Forms;

namespace ZenreZo.Controls
{
    /// <summary>
    /// A date picker that may hold no date: Value DateTime.MinValue shows an empty box and is
    /// given back until the user picks a date.
    /// </summary>
    public class NullableDateTimePicker : DateTimePicker
    {
        private bool _isNull;
        private DateTimePickerFormat _format = DateTimePickerFormat.Long;

        public new DateTimePickerFormat Format
        {
            get { return _format; }
            set
            {
                _format = value;
                if (!_isNull)
                {
                    base.Format = value;
                }
            }
        }

        public new DateTime Value
        {
            get { return _isNull ? DateTime.MinValue : base.Value; }
            set
            {
                if (value == DateTime.MinValue)
                {
                    _isNull = true;
                    base.Format = DateTimePickerFormat.Custom;
                    CustomFormat = " ";
                }
                else
                {
                    _isNull = false;
                    base.Format = _format;
                    base.Value = value;
                }
            }
        }

        /// <summary>
        /// A date picked by the user ends the empty state.
        /// </summary>
        protected override void OnValueChanged(EventArgs eventargs)
        {
            if (_isNull)
            {
                _isNull = false;
                base.Format = _format;
            }
            base.OnValueChanged(eventargs);
        }

        protected override void OnCloseUp(EventArgs eventargs)
        {
            if (_isNull)
            {
                Value = base.Value;
            }
            base.OnCloseUp(eventargs);
        }
    }
}
