using System;
using Boost.Engine;
using Boost.Engine.Loading;
using Microsoft.Xna.Framework;

namespace Boost
{
	//
	// class Flicker
	// produces a flicker value in the range [0..1]
	//
	class Flicker
	{
		//
		// class RandomLine
		// represents a random line in 1d space
		//
		private class RandomLine
		{
			// fields
			private Random random;
			/// <summary>
			/// value is a normalized position in [0..1] that GetValue maps into [minimum..maximum].
			/// </summary>
			private float minimum;
			private float maximum;
			private float minchange;
			private float maxchange;
			private float value;
			private float velocity;
			private float target;

			// initialize
			public RandomLine(Random r, float min, float max, float minc, float maxc)
			{
				// copy fields
				random = r;
				minimum = min;
				maximum = max;
				minchange = minc;
				maxchange = maxc;

				// initial value
				value = 0.5f;
				velocity = 1.0f;
				target = 0.5f;
			}

			// update the animation
			public void Update(double time)
			{
				// animate
				value += velocity * (float)time;
				// When the target is reached or passed, a new one is chosen. A zero velocity also
				// does this, so the line can never get stuck.
				if (velocity > 0.0f && value >= target ||
					velocity < 0.0f && value <= target || velocity == 0.0f) // NaN safety
				{
					// create a random target
					target = (float)random.NextDouble();

					// create a random velocity within bounds
					float change = minchange + (float)random.NextDouble() * (maxchange - minchange);
					// change is the time in seconds to reach the target; for example, from 0.5 to
					// 0.9 in 0.2 s gives a velocity of 2.0 per second.
					velocity = (target - value) / change;
				}
			}

			// gets the value of this field
			public float GetValue()
			{
				// interpolate between minimum and maximum
				return minimum + value * (maximum - minimum);
			}
		}

		//
		// class RandomSpike
		// creates a random spike in the range [0..1]
		//
		private class RandomSpike
		{
			// fields
			private Random random;
			private float minwait;
			private float maxwait;
			private float mininout;
			private float maxinout;
			private float minhold;
			private float maxhold;
			private Phase phase;
			private float inoutscale;
			private float countdown;

			// phases of the spike
			private enum Phase
			{
				Wait,
				In,
				Hold,
				Out,
			}

			// initialize
			public RandomSpike(Random r, float minw, float maxw, float minio, float maxio, float minh, float maxh)
			{
				// copy fields
				random = r;
				minwait = minw;
				maxwait = maxw;
				mininout = minio;
				maxinout = maxio;
				minhold = minh;
				maxhold = maxh;
				phase = Phase.Wait;
				// The first wait is randomized too, so flickers created at the same moment do not
				// spike together.
				countdown = minwait + (float)random.NextDouble() * (maxwait - minwait);
			}

			// update the animation
			public void Update(double time)
			{
				// count down
				countdown -= (float)time;
				if (countdown <= 0.0f)
				{
					switch (phase)
					{
						// wait is done, begin fading in
						case Phase.Wait:
							countdown = mininout + (float)random.NextDouble() * (maxinout - mininout);
							// A zero-length fade is allowed (mininout may be 0): the scale becomes
							// 0 instead of dividing by zero.
							inoutscale = (countdown > 0.0f ? 1.0f / countdown : 0.0f);
							phase = Phase.In;
							break;

						// fade in is done, transition to hold
						case Phase.In:
							countdown = minhold + (float)random.NextDouble() * (maxhold - minhold);
							phase = Phase.Hold;
							break;

						// hold is done, begin fading out
						case Phase.Hold:
							countdown = mininout + (float)random.NextDouble() * (maxinout - mininout);
							inoutscale = countdown > 0.0f ? 1.0f / countdown : 0.0f;
							phase = Phase.Out;
							break;

						// fade out is done, transition to wait
						case Phase.Out:
							countdown = minwait + (float)random.NextDouble() * (maxwait - minwait);
							phase = Phase.Wait;
							break;
					}
				}
			}

			// gets the value of this field
			public float GetValue()
			{
				switch (phase)
				{
					// currently waiting
					case Phase.Wait:
						return 0.0f;

					// currently in
					case Phase.In:
						// The value ramps from 0 to 1 as the countdown falls; for example, a 0.1 s
						// fade with 0.05 s left gives 0.5.
						return 1.0f - countdown * inoutscale;

					// currently holding
					case Phase.Hold:
						return 1.0f;

					// currently out
					case Phase.Out:
						return countdown * inoutscale;
				}

				// invalid phase
				return 0.0f;
			}
		}

		// fields
		private Random random;
		private RandomLine minimum;
		private RandomLine maximum;
		private RandomLine pulsevelocity;
		private float pulseangle;
		private RandomSpike spikezero;
		private RandomSpike spikeone;

		// initialize
		public Flicker()
		{
			// create a new random generator based on the state of the game's random generator
			random = new Random(Globals.Random.Next());
			// Each flicker draws its own seed from the global generator, so instances differ but
			// all follow the global seed.
			minimum = new RandomLine(random, 0.0f, 1.0f, 0.2f, 5.0f);
			maximum = new RandomLine(random, 0.0f, 1.0f, 0.2f, 5.0f);
			// The pulse speed wanders between 0 and 2π radians per second, which is at most one
			// sine cycle per second.
			pulsevelocity = new RandomLine(random, 0.0f, MathHelper.TwoPi, 0.1f, 1.0f);
			spikezero = new RandomSpike(random, 0.05f, 1.0f, 0.0f, 0.1f, 0.0f, 0.1f);
			spikeone = new RandomSpike(random, 0.05f, 1.0f, 0.0f, 0.1f, 0.0f, 0.1f);
		}

		// update the animation
		public void Update(double time)
		{
			// update animated fields
			minimum.Update(time);
			maximum.Update(time);
			pulsevelocity.Update(time);
			spikezero.Update(time);
			spikeone.Update(time);
			pulseangle += pulsevelocity.GetValue() * (float)time;
			// Wrapping keeps the angle small, so float precision does not wear away during long
			// sessions.
			pulseangle %= MathHelper.TwoPi;
		}

		// gets the value of this field
		public float GetValue()
		{
			// get min/max area
			float min = minimum.GetValue();
			// max is placed between min and 1, so max is always at least min; for example, min 0.4
			// with a factor of 0.5 gives 0.7.
			float max = min + maximum.GetValue() * (1.0f - min);

			// translate sine wave
			float pulse = (float)Math.Sin(pulseangle);
			// The sine goes negative, so translate can fall below min; the final clamp catches it.
			float translate = min + pulse * (max - min);

			// add spikes
			translate -= spikezero.GetValue() * 0.25f;
			// The two spikes pull down and push up by at most 0.25 each, before the clamp back
			// into [0..1].
			translate += spikeone.GetValue() * 0.25f;

			// saturate
			return MathHelper.Clamp(translate, 0.0f, 1.0f);
		}
	}
}
