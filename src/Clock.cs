/*
 * Turns a clock model's hour and minute hands about their local up axis each update to match the
 * machine's local time, and does nothing on click.
 */
using System;
using UnityEngine;

public class Clock : ThingBehavior
{
	private readonly Transform HourHand;
	private readonly Transform MinuteHand;
	const float hourClockSlice = 30.0f; // 360 / 12 cause we're using a 12hr clock
	const float minuteClockSlice = 6.0f; // 360 / 60
	const float secondClockSlice = 0.1f; // 6 / 60

	public Clock(GameObject model)
	{
		HourHand = model.transform.Find("hourHand_geo");
		MinuteHand = model.transform.Find("minuteHand_geo");
	}

	public void Update (float dt)
	{
		if (HourHand && MinuteHand)
		{
			var now = DateTime.Now;
			float hour = hourClockSlice * (now.Hour % 12);
			float minute = minuteClockSlice * now.Minute;
			minute += secondClockSlice * now.Second;

			// interpolate the hour between current time
			hour += (minute / 360.0f) * hourClockSlice;

			HourHand.localEulerAngles = Vector3.up * hour;
			MinuteHand.localEulerAngles = Vector3.up * minute;
		}
	}

	public void OnClick()
	{
	}
}
