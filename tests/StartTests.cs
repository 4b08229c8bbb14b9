/*
 * Checks that a new Play hides its world objects until Playing is reached within 200 steps, and
 * then moves the ninja forward.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootsIntoARunningWorld()
	{
		Play p = new Play();
		Assert.False(p.Scene.Preference._WorldThings.activeSelf);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Scene.Preference._WorldThings.activeSelf);
		p.Run(200);
		// The distance is read from a static member on Ninja, so its value is shared by every test
		// that runs in the same process.
		Assert.True(Ninja._Distance >= 5);
		Assert.Contains("Distance: 5", p.Log.ToString());
		Assert.True(p.Ninja.transform.position.x > 4.5f);
	}
}
