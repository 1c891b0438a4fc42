/// <summary>
/// Turns a Numeric's integer value into display text.
/// </summary>
public delegate string NumericValueFormatter(Numeric numeric, int value);
