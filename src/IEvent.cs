/// <summary>
/// Marks a class as an event that EventManager delivers to listeners of its type.
/// </summary>
public interface IEvent
{
}
