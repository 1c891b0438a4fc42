/// <summary>
/// Turns text into an integer value for a given Numeric.
/// </summary>
public delegate int NumericValueParser(Numeric numeric, string text);
