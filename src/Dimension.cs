/*
 * Byte bit flags; None and Default both equal zero, so they compare equal.
 */
using System;

[Flags]
public enum Dimension : byte
{
    None = 0x00,
    Default = 0x00,
    Positive = 0x01,
    Negative = 0x02
}
