/*
 * Moves a kinematic body along a Route as a repeating cycle: an initial delay, the trip forwards,
 * an end pause, the trip back, then a start pause. Reset must run before Update, because Reset
 * sets the mode, the delay and the starting position. ReadXml builds the piece from its timing
 * attributes and child elements.
 */
using System;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using System.Xml;
using Boost.Engine.Xml;
using Boost.Engine.Rendering;

namespace Boost
{
    class Thwamp : Base
    {
        // Delay till beginning
        public float InitialDelay;
        // Pause time at the start
        public float StartPause;
        // Travel time to the end
        public float TravelTime;
        // Pause time at the end
        public float EndPause;
        // Travel time back to the start
        public float BackTravelTime;
        // Route we follow
        public Route Route;

        // What we're doing now
        private int routeSegment;

        // How far left to go
        private float distance;
        /// <summary>
        /// Seconds left in the current pause. Update counts it down and clamps it at zero.
        /// </summary>
        private float delay;

        // Our current speed
        private float speed;

        private enum Mode
        {
            InitialDelay,
            Forwards,
            EndPause,
            Backwards,
            StartPause
        }

        /// <summary>
        /// Update switches this state in a loop, so one call can pass through several modes when
        /// pauses are zero.
        /// </summary>
        private Mode mode;

        public override void Reset()
        {
            routeSegment = 0;
            distance = 0;
            mode = Mode.InitialDelay;
            delay = InitialDelay;

            // Initial position
            Body.Position = Route.Segments[0].Start;
            Body.SetLinearVelocity(Vector2.Zero);
        }

        /// <summary>
        /// Timers are reduced before the switch runs. After a case changes mode and breaks, the
        /// loop runs again right away. A case that sets a new segment, or a time or distance still
        /// left, returns.
        /// </summary>
        public override void Update(double time)
        {
            // A chance to do stuff before the routing
            base.Update(time);

            // Time delay? Might be negative
            delay = Math.Max(0, delay - (float)time);

            // Travel distance? Might be negative
            distance = Math.Max(0, distance - speed * (float)time);

            // Keep changing mode while delays and distances run out
            while (true)
            {
                switch (mode)
                {
                    case Mode.InitialDelay:
                    case Mode.StartPause:
                        if (delay > 0)
                            return;

                        // Starting at -1 means the increment in Forwards lands on segment 0. A
                        // distance of 0 lets Forwards run in this same pass.
                        routeSegment = -1;
                        distance = 0;

                        mode = Mode.Forwards;
                        // For example, a Route.Length of 10 and a TravelTime of 2 give a speed of
                        // 5 for the whole trip.
                        speed = Route.Length / TravelTime;
                        break;

                    case Mode.Forwards:
                        if (distance > 0)
                            return;

                        // Next
                        routeSegment++;
                        // Past the last segment: stop the body and enter EndPause. The break
                        // re-checks the mode at once, so an EndPause of 0 starts the trip back in
                        // the same call.
                        if (routeSegment >= Route.Segments.Count)
                        {
                            delay = EndPause;
                            mode = Mode.EndPause;
                            Body.SetLinearVelocity(Vector2.Zero);
                            break;
                        }
                        else
                        {
                            RouteSegment segment = Route.Segments[routeSegment];
                            // Snapping to the segment start drops any overshoot from the previous
                            // segment, because the clamped distance does not carry leftover time
                            // over.
                            Body.Position = segment.Start;
                            Body.SetLinearVelocity(segment.Direction * speed);
                            // For example, a segment of length 4 at speed 5 lasts 0.8 seconds
                            // before the next one is chosen.
                            distance = segment.Length;
                            return;
                        }

                    case Mode.EndPause:
                        if (delay > 0)
                            return;

                        // Setting the index to Count makes the decrement in Backwards land on the
                        // last segment.
                        routeSegment = Route.Segments.Count;
                        distance = 0;

                        mode = Mode.Backwards;
                        speed = Route.Length / BackTravelTime;
                        break;

                    case Mode.Backwards:
                        if (distance > 0)
                            return;

                        // Previous
                        routeSegment--;
                        if (routeSegment < 0)
                        {
                            delay = StartPause;
                            mode = Mode.StartPause;
                            Body.SetLinearVelocity(Vector2.Zero);
                            break;
                        }
                        else
                        {
                            RouteSegment segment = Route.Segments[routeSegment];
                            // The trip back starts at the segment's far end, start plus direction
                            // times length, and moves against the direction.
                            Body.Position = segment.Start + segment.Direction * segment.Length;
                            Body.SetLinearVelocity(-segment.Direction * speed);
                            distance = segment.Length;
                            return;
                        }

                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// The incoming b is overwritten with the index AddBase returns. The attributes are read
        /// before ReadStartElement moves past the element that holds them.
        /// </summary>
        static public void ReadXml(XmlReader r, Level l, int b)
        {
            Thwamp thwamp = new Thwamp();
            b = l.AddBase(thwamp);

            thwamp.InitialDelay = r.GetSingleAttribute("initialdelay");
            thwamp.StartPause = r.GetSingleAttribute("startpause");
            thwamp.TravelTime = r.GetSingleAttribute("traveltime");
            thwamp.EndPause = r.GetSingleAttribute("endpause");
            thwamp.BackTravelTime = r.GetSingleAttribute("backtraveltime");

            r.ReadStartElement("thwamp");

            // Child elements are read by the level using this thwamp's index.
            l.ReadElements(r, b);

            r.ReadEndElement();
        }

        protected override void GetBodyDef(ref BodyDef bd)
        {
            // Box2D kinematic bodies move only by the velocity set here, not by forces or gravity.
            bd.type = BodyType.Kinematic;
        }

        public override Vector2 GetOrigin()
        {
            // This matches the position Reset gives the body, so the body is built where the route
            // begins.
            return Route.Segments[0].Start;
        }

        public override int GetCategory()
        {
            return CollisionFilter.LevelKinematic;
        }
    }
}
