/// <summary>
/// What a special debris does while alive and when clicked.
/// </summary>
public interface ThingBehavior
{
	void Update(float dt);
	void OnClick();
}
