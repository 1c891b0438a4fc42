/// <summary>
/// A numeric value named by the NumericValue* delegates.
/// </summary>
public class Numeric
{
}
