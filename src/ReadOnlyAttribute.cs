/// <summary>
/// Shows a serialized field without letting it be edited.
/// </summary>
public class ReadOnlyAttribute : System.Attribute
{
}
