/*
 * On click, explodes the owning debris, shakes the camera, plays an explosion sound at its
 * position and counts the bomb stat.
 */
using UnityEngine;

public class Bomb : ThingBehavior
{
	private readonly SpaceDebris parent;

	public Bomb(SpaceDebris inParent)
	{
		parent = inParent;
	}

	public void Update(float dt)
	{
	}

	public void OnClick()
	{
		parent.Explode();
		CameraControl.instance.Shake(20.0f);
		World.Sound.PlayExplosion(parent.position);
		SaveGame.IncrementStat(AchievementStat.BombExploded);
	}
}
