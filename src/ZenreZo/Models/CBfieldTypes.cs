/*
 * Numeric codes for field kinds, with the valid kinds numbered 0 through 13.
 */
namespace ZenreZo.Models
{
    public enum CBfieldTypes
    {
        /// <summary>
        /// Negative, so it falls outside every valid code.
        /// </summary>
        INVALID = -1,
        LABEL = 0,
        TEXT = 1,
        DATE = 2,
        DATETIME = 3,
        RADIO = 4,
        CHECKBOX = 5,
        DROPDOWN = 6,
        LOOKUP = 7,
        MEMO = 8,
        LINK = 9,
        ACTION = 10,
        FILE = 11,
        URL = 12,
        NUMBER = 13,
    }
}
