/*
 * Drifts a single background cloud with a random walk. Each Update nudges its heading and speed by
 * random amounts scaled by elapsed time and clamps both, then moves the position. It then bounces
 * the heading off a vertical band and wraps X around a fixed span; GetPosition reads the result.
 */
using System;
using Microsoft.Xna.Framework;

namespace Boost
{
    class Cloud
    {
        const float MinAngle = 2.5132742f;
        const float MaxAngle = 3.7699113f;
        const float MinPerturb = -MathHelper.Pi;
        const float MaxPerturb = MathHelper.Pi;
        const float MinAcceleration = -10;
        const float MaxAcceleration = 10;
        const float MinVelocity = 2;
        const float MaxVelocity = 15;
        const float MinX = -300;
        const float MaxX = 1380;

        /// <summary>
        /// Each cloud gets its own generator, seeded once from Globals.Random.
        /// </summary>
        Random random;
        float miny, maxy;
        float angle;
        float velocity;

        Vector2 position;

        public Cloud(Vector2 p, float min, float max)
        {
            random = new Random(Globals.Random.Next());
            miny = min;
            maxy = max;
            // Heading starts at MaxPerturb; velocity starts at zero, but the first Update clamps
            // it up to MinVelocity.
            angle = MaxPerturb;
            position = p;
        }

        public void Update(double time)
        {
            // perturb based on angle last frame.
            float perturb = MinPerturb + (float)random.NextDouble() * (MaxPerturb - MinPerturb);
            angle += perturb * (float)time;
            angle = MathHelper.Clamp(angle, MinAngle, MaxAngle);

            // accelerate based on speed last frame.
            float acceleration = MinAcceleration + (float)random.NextDouble() * (MaxAcceleration - MinAcceleration);
            velocity += acceleration * (float)time;
            velocity = MathHelper.Clamp(velocity, MinVelocity, MaxVelocity);

            // update position
            Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * velocity;
            position += offset * (float)time;
            if (position.Y < miny)
            {
                // Mirrors the heading about MaxPerturb to its lower side (3.5 becomes about 2.78),
                // which makes sin non-negative so Y grows back toward miny.
                angle = MaxPerturb - Math.Abs(angle - MaxPerturb);
            }
            if (position.Y > maxy)
            {
                angle = MaxPerturb + Math.Abs(angle - MaxPerturb);
            }
            if (position.X < MinX)
            {
                // Wraps across the 1680-unit span: an X of -301 becomes 1379.
                position.X += MaxX - MinX;
            }
            if (position.X > MaxX)
            {
                position.X -= MaxX - MinX;
            }
        }

        public Vector2 GetPosition()
        {
            return position;
        }
    }
}
