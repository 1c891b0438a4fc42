/// <summary>
/// Callback type receiving a Numeric and its new integer value.
/// </summary>
public delegate void NumericValueChangedHandler(Numeric numeric, int value);
