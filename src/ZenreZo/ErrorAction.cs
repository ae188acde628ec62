/*
 * Flags for handling an error; Both is Rethrow plus ShowError (1 | 2).
 */
using System;

namespace ZenreZo
{
    [Flags]
    public enum ErrorAction
    {
        Rethrow = 1,
        ShowError = 2,
        LogOnly = 4,
        Both = 3
    }
}
