/*
 * Moves a kinematic Box2D loop, sized to the camera view, along the level's camera route at a
 * fixed speed, and uses it as the edge of play. Each Update does several jobs in turn: it resumes
 * after a freeze, counts down route pauses and eases the zoom. It then starts the next segment
 * when the current one runs out, damages avatars outside the border box, moves the audio listener
 * and tests the frame's movement against checkpoint lines. The constructor calls Reset before any
 * Update, and Freeze with the frozen flag carries the velocity across a gap in updates.
 */
namespace Boost
{
    using System;
    using Microsoft.Xna.Framework;
    using Box2D.XNA;
    using Boost.Engine.Rendering;
    using Boost.Engine;

    class ScreenBorder
    {
        /// <summary>
        /// Builds the body asleep at the start of the first route segment, with one loop fixture
        /// whose four corners are the camera's half extents at zoom 1; the fixture's user data
        /// points back here.
        /// </summary>
        public ScreenBorder(World w, Level l)
        {
            this.physics = w;
            this.lcontent = l;

            // The border rectangle is in pixels, reaching x 1152 on the right and y 648 at the
            // bottom, clipped to the video mode's title-safe area; Update and Render map it into
            // world space.
            var srect = new Rectangle(128, 72, 1024, 576);
            this.border = Rectangle.Intersect(srect, Services.RenderingService.VideoMode.TitleSafeArea);

            var shape = new LoopShape();
            shape._vertices = new Vector2[] {
                new Vector2(-Camera.HalfWidthInMeters, Camera.HalfHeightInMeters),
                new Vector2(-Camera.HalfWidthInMeters,-Camera.HalfHeightInMeters),
                new Vector2( Camera.HalfWidthInMeters,-Camera.HalfHeightInMeters),
                new Vector2( Camera.HalfWidthInMeters, Camera.HalfHeightInMeters)
                };
            shape._count = 4;

            var bdef = new BodyDef();
            bdef.type = BodyType.Kinematic;
            bdef.position = l.CameraRoute.Segments[0].Start;
            bdef.awake = false;
            this.body = this.physics.CreateBody(bdef);

            var fdef = new FixtureDef();
            fdef.shape = shape;
            fdef.restitution = Restitution;
            fdef.userData = this;
            fdef.filterCategory = CollisionFilter.ScreenBorder;
            this.body.CreateFixture(fdef);
            // Box2D fixtures clone the shape from their definition, so the loop is read back from
            // the fixture so that UpdateLoop edits the shape the body really uses.
            this.loop = (LoopShape)this.body.GetFixtureList().GetShape();

            this.Reset();
        }

        const float Restitution = 0.25f;
        const float Speed = 2.5f;

        private static readonly Microsoft.Xna.Framework.Color Color = Microsoft.Xna.Framework.Color.SteelBlue;

        const float EasyDPS = 10.0f / 3.0f;
        const float DamagePerSecond = 10.0f;
        const float HardDPS = 20.0f;
        const float MultiplayerDPS = 5.0f;

        private World physics;
        private Level lcontent;
        private Rectangle border;
        private Body body;
        private LoopShape loop;
        /// <summary>
        /// Index of the segment being travelled; -1 after Reset, so the first Update starts segment
        /// 0.
        /// </summary>
        private int routeSegment;
        /// <summary>
        /// Metres left on the current segment; Update lowers it by Speed times the frame time and
        /// moves on at zero or below.
        /// </summary>
        private float distance;
        /// <summary>
        /// Seconds left in a camera pause; while positive, Update returns before zooming, moving on
        /// or dealing damage.
        /// </summary>
        private float pauseTime;
        private float zoom;
        private float zoomTarget;
        private float zoomPerSecond;
        private bool frozen;
        private Vector2 frozenVelocity;
        private Vector2 previousPosition;
        private bool atEnd;

        public Vector2 Position
        {
            get { return this.body.Position; }
        }

        public float Zoom
        {
            get { return this.zoom; }
        }

        public bool AtEnd
        {
            get { return this.atEnd; }
        }

        public void Update(double time)
        {
            var route = this.lcontent.CameraRoute;

            // Restores the velocity saved by Freeze and wakes the body on the first update after a
            // freeze or Reset.
            if (this.frozen)
            {
                this.body.SetAwake(true);
                this.body.SetLinearVelocity(this.frozenVelocity);
                this.frozen = false;
            }

            var doingPauses = false;

            // When a pause ends in this frame, doingPauses keeps the pause check below from
            // catching the same pause point again, since the segment was not advanced when it was
            // consumed.
            if (this.pauseTime > 0)
            {
                this.pauseTime = Math.Max(0, this.pauseTime - (float)time);

                if (this.pauseTime > 0)
                {
                    return;
                }

                doingPauses = true;
            }

            // Steps the zoom toward its target by at most zoomPerSecond times the frame time: zoom
            // 1, target 1.5, rate 0.1 and a 0.5 s frame give zoomMax 0.05, so zoom becomes 1.05.
            if (this.zoom != this.zoomTarget)
            {
                float zoomMax = this.zoomPerSecond * (float)time;
                float zoomChange = MathHelper.Clamp(this.zoomTarget - this.zoom, -zoomMax, zoomMax);
                this.zoom += zoomChange;
                this.UpdateLoop();
            }

            this.distance -= Speed * (float)time;

            // A pause point near the next segment's start stops the body and returns without
            // advancing, so this branch runs again once the pause has counted down.
            if (this.distance <= 0)
            {
                if (this.routeSegment + 1 < route.Segments.Count)
                {
                    var seg = route.Segments[this.routeSegment + 1];

                    if (!doingPauses)
                    {
                        foreach (var cp in this.lcontent.CameraPauses)
                        {
                            // If the pause point is near the start coordinate, consume it
                            var pauseDelta = cp.Position - seg.Start;

                            if (pauseDelta.LengthSquared() < cp.Radius * cp.Radius)
                            {
                                this.body.SetLinearVelocity(Vector2.Zero);
                                this.pauseTime = cp.PauseTime;
                                return;
                            }
                        }
                    }

                    // Every zoom point in range of the next segment's start is applied, so the
                    // last match in the list wins.
                    foreach (var cz in this.lcontent.CameraZooms)
                    {
                        // If the zoom target is near the start coordinate, consume it
                        var zoomDelta = cz.Position - seg.Start;

                        if (zoomDelta.LengthSquared() < cz.Radius * cz.Radius)
                        {
                            this.zoomTarget = cz.Zoom;
                            this.zoomPerSecond = cz.ZoomPerSecond;
                        }
                    }

                    this.routeSegment += 1;
                    // Velocity aims from the body's current position at the segment end, and
                    // distance is that length; a 10 m gap at Speed 2.5 takes 4 seconds. A
                    // zero-length gap gives zero velocity and distance, so the next Update moves
                    // on again.
                    var segmentDelta = seg.End - this.body.Position;
                    var len = segmentDelta.Length();
                    var normal = len > 0 ? Vector2.Normalize(segmentDelta) : Vector2.Zero;
                    this.body.SetLinearVelocity(normal * Speed);
                    this.distance = len;
                }
                else
                {
                    // Past the last segment the body stops and AtEnd turns true; this branch
                    // repeats each later frame because distance keeps falling.
                    this.body.SetLinearVelocity(Vector2.Zero);
                    this.atEnd = true;
                }
            }

            var halfWidth = Camera.HalfWidthInMeters * this.zoom;
            var halfHeight = Camera.HalfHeightInMeters * this.zoom;

            // The border rectangle mapped to world space at the current zoom: pixel y grows
            // downward from the top of the view, so the rectangle's Bottom gives the lower world Y
            // and its Top the upper.
            var aabb = new AABB();
            aabb.lowerBound = this.body.GetWorldCenter() +
                new Vector2(-halfWidth + this.border.Left * Camera.MetersPerPixel * zoom, halfHeight - this.border.Bottom * Camera.MetersPerPixel * zoom);
            aabb.upperBound = this.body.GetWorldCenter() +
                new Vector2(-halfWidth + this.border.Right * Camera.MetersPerPixel * zoom, halfHeight - this.border.Top * Camera.MetersPerPixel * zoom);

            // Single player picks the rate by difficulty, any other difficulty keeping
            // DamagePerSecond; otherwise MultiplayerDPS. On Easy a 0.3 s frame deals 10/3 × 0.3 =
            // 1.
            var dps = DamagePerSecond;

            if (Globals.Session.IsSinglePlayer)
            {
                switch (Globals.Session.Difficulty)
                {
                    case Difficulty.Easy:
                        dps = EasyDPS;
                        break;

                    case Difficulty.Normal:
                        dps = DamagePerSecond;
                        break;

                    case Difficulty.Hard:
                        dps = HardDPS;
                        break;
                }
            }
            else
            {
                dps = MultiplayerDPS;
            }

            foreach (var a in Globals.Session.Avatars)
            {
                if (a != null && a.IsActive && !a.InsideAABB(aabb))
                {
                    a.NotifyDying((float)time * dps);
                }
            }

            Globals.AudioService.UpdateListener(this.body.Position, this.body.GetLinearVelocity());

            var now = this.body.Position;
            var delta = now - this.previousPosition;

            // The movement from previousPosition to now and each checkpoint's transformed edge are
            // treated as two segments; t places the crossing along the movement and u along the
            // edge, and both must lie in 0 to 1 with a 0.01 margin. Parallel lines give a zero
            // cross product and never count.
            if (delta.LengthSquared() > 0)
            {
                foreach (var checkpoint in Globals.Level.Checkpoints)
                {
                    var e1 = checkpoint.LevelBase.Transform(checkpoint.Vertices[0]);
                    var e2 = checkpoint.LevelBase.Transform(checkpoint.Vertices[1]);
                    var d2 = e2 - e1;
                    float t;
                    float u;

                    var d2cross = Cross(delta, d2);
                    t = (d2cross != 0) ? Cross(e1 - this.previousPosition, d2) / d2cross : Single.MaxValue;

                    var csCross = Cross(d2, delta);
                    u = (csCross != 0) ? Cross(this.previousPosition - e1, delta) / csCross : Single.MaxValue;

                    if (d2cross != 0 && t > -0.01f && t <= 1.01f &&
                        csCross != 0 && u > -0.01f && u <= 1.01f)
                    {
                        Globals.Session.CheckpointCamera(checkpoint);
                    }
                }

                // previousPosition only advances when the body moved.
                this.previousPosition = now;
            }
        }

        /// <summary>
        /// Z component of the 2D cross product; zero for parallel vectors.
        /// </summary>
        private float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Puts the camera back at the route start with zoom 1, no pause and not at its end, and
        /// sets frozen so the next Update wakes the body with frozenVelocity.
        /// </summary>
        public void Reset()
        {
            this.body.Position = this.lcontent.CameraRoute.Segments[0].Start;
            this.previousPosition = this.body.Position;
            this.routeSegment = -1;
            this.distance = 0;
            this.pauseTime = 0;
            this.zoom = 1;
            this.zoomTarget = 1;
            this.zoomPerSecond = 0.1f;
            this.UpdateLoop();
            this.atEnd = false;
            this.frozen = true;
        }

        /// <summary>
        /// The frozen check keeps a second call from overwriting the saved velocity with that of
        /// the sleeping body.
        /// </summary>
        public void Freeze()
        {
            if (!this.frozen)
            {
                this.frozenVelocity = this.body.GetLinearVelocity();
                this.body.SetAwake(false);
                this.frozen = true;
            }
        }

        /// <summary>
        /// Draws the border rectangle at zoom 1 around the body position, clockwise from the
        /// top-left corner, ignoring the current zoom.
        /// </summary>
        public void Render(RenderDebug d)
        {
            var topLeft = this.Position + new Vector2(-Camera.HalfWidthInMeters, Camera.HalfHeightInMeters);
            var tl = new Vector2(
               topLeft.X  + this.border.Left * Camera.MetersPerPixel,
               topLeft.Y  - this.border.Top * Camera.MetersPerPixel);
            var br = new Vector2(
                topLeft.X + this.border.Right * Camera.MetersPerPixel,
                topLeft.Y - this.border.Bottom * Camera.MetersPerPixel);

            d.MoveTo(tl);
            d.LineTo(br.X, tl.Y, Color);
            d.LineTo(br, Color);
            d.LineTo(tl.X, br.Y, Color);
            d.LineTo(tl, Color);
        }

        /// <summary>
        /// Rewrites the live loop's four corners in place at the current zoom, in the constructor's
        /// order.
        /// </summary>
        private void UpdateLoop()
        {
            var halfWidth = Camera.HalfWidthInMeters * this.zoom;
            var halfHeight = Camera.HalfHeightInMeters * this.zoom;

            this.loop._vertices[0] = new Vector2(-halfWidth, halfHeight);
            this.loop._vertices[1] = new Vector2(-halfWidth, -halfHeight);
            this.loop._vertices[2] = new Vector2(halfWidth, -halfHeight);
            this.loop._vertices[3] = new Vector2(halfWidth, halfHeight);
        }
    }
}
