/*
 * Angle helpers in degrees: one gives the unit vector for an angle, the other the signed shortest
 * turn between two angles.
 */
using UnityEngine;

public static class Globals
{
	public static Vector2 GetAngleVector2D(float deg)
	{
		float rad = deg * Mathf.Deg2Rad;
		return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
	}

	// from에서 to로 가장 짧게 도는 각도 (-180, 180]
	public static float GetDiffAngle(float from, float to)
	{
		// From 350 to 10, the value -340 becomes 20. From 10 to 350, the value 340 becomes -20.
		float diff = (to - from) % 360f;
		if(diff < 0f) diff += 360f;
		if(diff > 180f) diff -= 360f;
		return diff;
	}
}
