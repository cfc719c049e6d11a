/*
 * Runs one player's circular physics body in a Box2D world, from spawning through input, per-frame
 * simulation and death. Input maps a controller to rotation, thrust, boost, target cycling and
 * firing the held weapon. Update advances every timer, applies gravity, boost pullback and weapon
 * forces, eases the values read by the HUD and audio, detects crushing, and starts despawning at
 * zero health. Other objects call the Notify methods to apply damage, healing, gates, weapons and
 * stops, and Render consumes the sparkle count and explosion flag that Update leaves behind. A
 * null body means not spawned: the getters fall back, but several methods require Spawn first.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boost.Engine.Calculate;
using Box2D.XNA;

namespace Boost
{
    /// <summary>
    /// One instance per player slot, reused across lives: Spawn rebuilds the body and resets
    /// per-life state, and Despawn destroys only the body.
    /// </summary>
    class Avatar : IContactNotify, IControllable
    {
        private static readonly Color ThrustColor = new Color(0.9f, 0.9f, 0.9f);
        private static readonly Color InactiveThrustColor = new Color(0.4f, 0.4f, 0.4f);

        /// <summary>
        /// BeginContact picks one of these at random for contacts that are neither the
        /// lower-indexed side of an avatar pair nor a Bumper.
        /// </summary>
        private static readonly string[] impactSounds = 
        {
            "Impact_Solid",
            "Impact1",
            "Impact2",
            "Impact3",
            "LargerImpact",
            "Impact_Foley"
        };

        /// <summary>
        /// Base circle radius. Active weapons add to it and despawning shrinks it toward zero in
        /// Update.
        /// </summary>
        private const float Radius = 1;
        private const float Density = 1;
        private const float Restitution = 0.2f;
        /// <summary>
        /// Largest distance per physics step. LimitSpeed divides it by the step time, so at 1/60 s
        /// the speed cap is 0.75 * 60 = 45 units per second.
        /// </summary>
        private const float TranslationLimit = 0.75f;
        /// <summary>
        /// Force at full trigger. Station keeping divides by it to find the trigger fraction that
        /// hovers.
        /// </summary>
        private const float MaximumThrust = 40;
        /// <summary>
        /// Angular speed at full rotation input. NotifyStop also uses it as the upper bound of a
        /// random launch angle.
        /// </summary>
        private const float MaximumAngularVelocity = MathHelper.Pi;
        /// <summary>
        /// ApplyRotation refuses to turn further once the angle passes ±π/3 (60 degrees).
        /// </summary>
        private const float RotationRange = MathHelper.Pi / 3;
        /// <summary>
        /// Boost chain: a 60 impulse, then a 5 s recharge; after 0.5 s a pullback budget of 30 is
        /// spent against the boost over a further 0.5 s.
        /// </summary>
        private const float BoostRechargeTime = 5;
        private const float BoostImpulse = 60;
        private const float BoostPullback = 30;
        private const float BoostPullbackDelay = 0.5f;
        private const float BoostPullbackTime = 0.5f;

        public const float MaximumHealth = 100;
        /// <summary>
        /// Zero, so NotifyHit never finds the avatar invulnerable and every hit lands.
        /// </summary>
        private const float InvulnerableTime = 0;
        /// <summary>
        /// Health per second regained by a practice dummy in Update.
        /// </summary>
        private const float StationKeepingRecharge = 1;
        private const float MaxStopImpulse = 10;
        /// <summary>
        /// Crush threshold for the pairwise contact sum in Update. It must be exceeded for longer
        /// than MaxCrushedTime before health is set to zero.
        /// </summary>
        private const float CompressiveStrength = 1000;
        private const float MaxCrushedTime = 0.2f;
        private const float HealthDisplaySpeed = 1;
        /// <summary>
        /// The visible, feedback, sound and scale values below are eased in 0..1 (or toward a
        /// scale) at these per-second rates.
        /// </summary>
        private const float BoostVisibleUpRate = 1;
        private const float BoostVisibleDownRate = 4;
        private const float HealthCountdownTime = 1;
        private const float HealthVisibleUpRate = 10;
        private const float HealthVisibleCooldownTime = 2.5f;
        private const float HealthVisibleDownRate = 2;
        private const float FeedbackCountdownTime = 0.5f;
        private const float FeedbackContinuousStrength = 0.5f;
        private const float FeedbackUpRate = 5;
        private const float FeedbackDownRate = 5;
        private const float ScaleRate = 5;
        private const float TargetArrowRate = 10;
        /// <summary>
        /// Reciprocals of durations: damageSound ramps fully in 0.15 s and the weapon visuals in
        /// 0.35 s.
        /// </summary>
        private const float DamageSoundRate = 1f / 0.15f;
        private const float WeaponRate = 1f / 0.35f;
        /// <summary>
        /// Sparkle accumulation per second during the 0.5 s after a boost, used in place of
        /// trigger-driven thrust.
        /// </summary>
        private const float BoostFakeThrust = 200;

        /// <summary>
        /// Render emits one boost particle per 5 accumulated sparkle units, placed 2 visible radii
        /// behind the thrust direction.
        /// </summary>
        private const float ThrustPerSparkle = 5;
        private const float SparkleDistance = 2;

        private World physics;
        private int index;
        private AvatarColor color;
        /// <summary>
        /// Null until Spawn and again after Despawn. IsActive, Position and Mass test it; Velocity,
        /// TestCircle, InsideAABB, NotifyStop and KillVelocity do not.
        /// </summary>
        private Body body;
        /// <summary>
        /// Shape of the body's single fixture, read back after creation so that radius writes in
        /// Update change the collision circle.
        /// </summary>
        private CircleShape circle;
        private Controller controller;
        /// <summary>
        /// boostTimer counts down the recharge, boostPullback is the impulse budget still to spend,
        /// and boostPullbackTimer counts up since the last boost, capped at 1.
        /// </summary>
        private float boostTimer, boostPullback, boostPullbackTimer;
        private Vector2 boostPullbackDirection;
        private bool hasBoosted;
        private float health;
        private float invulnerableTimer;
        private bool despawning;
        private float despawnTimer;
        private Weapon weapon;
        /// <summary>
        /// Index into Session.Avatars chosen by the player. targetArrowTarget lags behind it until
        /// the arrow has faded out.
        /// </summary>
        private int target;
        /// <summary>
        /// Remaining seconds of each weapon's effect, indexed like Weapon.Weapons. A value above
        /// zero means the effect is active.
        /// </summary>
        private float[] weaponEffects;
        private bool invertControls;
        private bool stationKeeping;
        private Vector2 stationKeepingPosition;
        /// <summary>
        /// One award slot per level checkpoint, sized once at construction and kept across
        /// respawns.
        /// </summary>
        private CheckpointAward[] checkpoints;
        private int gateCount, deathCount;

        private float crushedTime;
        private bool feedbackContinuous;
        private float feedbackCountdown, healthCountdown, thrustStrength; // input
        private float healthDisplay, boostVisible, healthVisible, healthVisibleCooldown, feedbackStrength, visibleScale, damageSound; // visuals
        private bool crushExplosion;
        private float bubbleVisible, magnetVisible, weightVisible;

        private float targetArrowVisible;
        private int targetArrowTarget;
        private Weapon targetArrowWeapon;

        private float thrustSparkle;

        /// <summary>
        /// Drifting offset added to the rotation and vertical inputs while station keeping under
        /// inverted controls, with its current goal and the time to reach it.
        /// </summary>
        private float invertComp, targetInvComp, invCompTime;

        private int healthPickups;
        /// <summary>
        /// Multiplayer medal tracking: the opponent slots attacked, and for each opponent slot the
        /// weapon indices used on it.
        /// </summary>
        private Set32 opponentsAttacked;
        private Set32[] attacksUsedOnOpponent;

        public int Index
        {
            get { return index; }
        }

        public Vector2 Position
        {
            // The getter reads the world centre of mass and the setter moves the body's origin.
            // Both do nothing useful when despawned, where the getter returns zero.
            get { return (body == null) ? Vector2.Zero : body.GetWorldCenter(); }
            set { if (body != null) body.Position = value; }
        }

        public Vector2 Direction
        {
            get { return GetThrustDirection(); }
        }

        public Vector2 Velocity
        {
            // No null check, so this is only valid while the avatar is spawned.
            get { return body.GetLinearVelocity(); }
        }

        public bool IsActive
        {
            get { return (body != null); }
        }

        public Color Color
        {
            get { return color.Color; }
        }

        public AvatarColor AvatarColor
        {
            get { return color; }
        }

        public float Mass
        {
            get { return (body == null) ? 0 : body.GetMass(); }
        }

        public Controller Controller
        {
            get { return controller; }
        }

        public bool IsFullHealth
        {
            get { return health >= MaximumHealth; }
        }

        public bool NoBoost
        {
            get { return !hasBoosted; }
        }

        public float ThrustStrength
        {
            get { return thrustStrength; }
        }

        public float BoostVisible
        {
            get { return boostVisible; }
        }

        public float HealthVisible
        {
            get { return healthVisible; }
        }

        public float HealthDisplay
        {
            get { return healthDisplay; }
        }

        public float FeedbackStrength
        {
            get { return feedbackStrength; }
        }

        public float VisibleScale
        {
            get { return visibleScale; }
        }

        public float DamageSound
        {
            get { return damageSound; }
        }

        public float TargetArrowVisible
        {
            get { return targetArrowVisible; }
        }

        public Weapon TargetWeapon
        {
            get { return targetArrowWeapon; }
        }

        public int Target
        {
            get { return targetArrowTarget; }
        }

        public int DeathCount
        {
            get { return deathCount; }
        }

        public int GateCount
        {
            get { return gateCount; }
        }

        public bool IsInvert
        {
            get { return weaponEffects[Weapon.Invert] > 0; }
        }

        public bool IsBubble
        {
            get { return weaponEffects[Weapon.Bubble] > 0; }
        }

        public float BubbleVisible
        {
            get { return bubbleVisible; }
        }

        public float MagnetVisible
        {
            get { return magnetVisible; }
        }

        public Vector2 MagnetOrientation
        {
            // Casts the shared magnet instance in Weapon.Weapons and asks it for this avatar's
            // orientation.
            get { return ((WeaponMagnet)Weapon.Weapons[Weapon.Magnet]).GetOrientation(this); }
        }

        public float WeightVisible
        {
            get { return weightVisible; }
        }

        /// <summary>
        /// Dummies regenerate health in Update and never start despawning at zero health.
        /// </summary>
        public bool IsPracticeDummy { get; set; }

        /// <summary>
        /// Array sizes come from Globals, so the level and the avatar count must be set before
        /// construction. No body exists until Spawn.
        /// </summary>
        public Avatar(World p, int i, AvatarColor c)
        {
            physics = p;
            index = i;
            color = c;
            body = null;
            boostTimer = 0;
            boostPullback = 0;
            boostPullbackTimer = 1;
            boostPullbackDirection = Vector2.Zero;
            weaponEffects = new float[Weapon.Weapons.Length];
            checkpoints = new CheckpointAward[Globals.Level.Checkpoints.Count];
            attacksUsedOnOpponent = new Set32[Globals.AvatarCount];
        }

        /// <summary>
        /// Exchanges only the weapon-effect arrays by reference, so each avatar takes over the
        /// other's active effect timers. The visual ramps and every other field stay where they
        /// were.
        /// </summary>
        public void SwapStuff(Avatar swap)
        {
            float[] tmp = swap.weaponEffects;
            swap.weaponEffects = weaponEffects;
            weaponEffects = tmp;
        }

        /// <summary>
        /// Clears the old controller's Target before linking the new one, so this method never
        /// leaves two controllers pointing at the same avatar.
        /// </summary>
        public void SetController(Controller c)
        {
            if (controller != null)
                controller.Target = null;
            controller = c;
            if (controller != null)
                controller.Target = this;
        }

        /// <summary>
        /// Called each frame with the step time in seconds. Order matters: station-keeping inputs,
        /// timers, visual easing, weapon effects, forces, radius, targeting, crush test and death.
        /// Despawn runs at the end, so later steps still see the body.
        /// </summary>
        public void Update(double time)
        {
            if (body == null)
                return;

            // Autopilot that holds the position captured by StartStationKeeping. Rotation and
            // thrust are computed here instead of read from the controller.
            if (stationKeeping)
            {
                Vector2 thrust = GetThrustDirection();
                Vector2 velocity = body.GetLinearVelocity();

                // Trigger fraction whose thrust cancels gravity. For mass π (radius 1, density 1),
                // an upright thrust direction (0,1) and a gravity Y of -10, this gives 31.4 / 40 ≈
                // 0.785.
                float vertical = -Globals.Gravity.Y * body.GetMass() / (thrust.Y * MaximumThrust);
                // The wanted vertical speed is a sixth of the height error per second. Vertical
                // thrust is nudged by 0.1 toward it.
                float verticalTarget = (stationKeepingPosition.Y - body.Position.Y) / 6;
                // Change vertical thrust slightly to counter-act our vertical velocity
                if (velocity.Y < verticalTarget)
                    vertical += 0.1f;
                else if (velocity.Y > verticalTarget)
                    vertical -= 0.1f;

                // Wanted horizontal speed is the offset / 3.375. The speed error becomes a tilt of
                // 0.1 rad per unit, turned into rotation input. Example: 3.375 units right of the
                // anchor and at rest gives a target of -1, an error of -1 and a tilt of 0.1 rad,
                // so the input is 0.1 / 1.047 ≈ 0.095.
                float horizontalTarget = (stationKeepingPosition.X - body.Position.X) / 3.375f;
                float horizontalVelocity = horizontalTarget - velocity.X;
                float targetAngle = -horizontalVelocity * 0.1f;
                float targetRotation = (targetAngle - body.Rotation) / RotationRange;
                targetRotation = MathHelper.Clamp(targetRotation, -1, 1);

                // Inverted controls negate the steering, then add invertComp. It moves toward
                // targetInvComp at 1/invCompTime per second, and a zero invCompTime makes it jump
                // there.
                if (invertControls)
                {
                    float previous = targetRotation;
                    targetRotation = -targetRotation;

                    if (invertComp != targetInvComp)
                    {
                        if (invertComp > targetInvComp)
                            invertComp = Math.Max(targetInvComp, invertComp - (float)time / invCompTime);
                        else
                            invertComp = Math.Min(targetInvComp, invertComp + (float)time / invCompTime);
                    }
                    else
                    {
                        // New goal once reached: previous - (-previous) = 2 × previous, pushed to
                        // a magnitude of at least 0.2. It is then scaled by a random 0.5..1.5 and
                        // paired with a random 0..1 s travel time.
                        targetInvComp = previous - targetRotation;

                        if (targetInvComp <= 0 && targetInvComp > -0.2f)
                            targetInvComp = -0.2f;
                        if (targetInvComp >= 0 && targetInvComp < 0.2f)
                            targetInvComp = 0.2f;

                        targetInvComp *= 0.5f + (float)Globals.Random.NextDouble();
                        invCompTime = (float)Globals.Random.NextDouble();
                    }

                    targetRotation += invertComp;
                    targetRotation = MathHelper.Clamp(targetRotation, -1, 1);

                    vertical += invertComp * MaximumThrust * 0.025f;
                }
                else
                {
                    // Zeroing all three makes the next inversion begin with the value equal to its
                    // goal, so a fresh goal is picked at once.
                    targetInvComp = 0;
                    invertComp = 0;
                    invCompTime = 0;
                }

                ApplyThrust(thrust, vertical);
                ApplyRotation(targetRotation);
            }

            if (IsPracticeDummy)
                health = Math.Min(health + (float)time * StationKeepingRecharge, MaximumHealth);

            boostTimer = Math.Max(boostTimer - (float)time, 0);
            boostPullbackTimer = Math.Min(boostPullbackTimer + (float)time, 1); // Guard against overflow
            invulnerableTimer = Math.Max(invulnerableTimer - (float)time, 0);
            healthCountdown = Math.Max(healthCountdown - (float)time, 0);
            feedbackCountdown = Math.Max(feedbackCountdown - (float)time, 0);

            // The shown health fraction moves at most 1 per second. A drop from 100 to 50 takes
            // 0.5 s to appear.
            float toHealth = health / MaximumHealth;
            float amount = HealthDisplaySpeed * (float)time;
            float diff = MathHelper.Clamp(toHealth - healthDisplay, -amount, amount);
            healthDisplay += diff;

            // At 5 per second the despawn shrink completes in 0.2 s.
            if (despawning)
                despawnTimer = Math.Min(despawnTimer + 5 * (float)time, 1);

            if (boostTimer == 0)
                boostVisible = Math.Min(boostVisible + (float)time * BoostVisibleUpRate, 1);
            else
                boostVisible = Math.Max(boostVisible - (float)time * BoostVisibleDownRate, 0);

            // Spawn and ApplyBoost set the pullback timer to 0, so the first 0.5 s after either
            // accumulate sparkles at a fixed 200/s (40 particles per second). Otherwise full
            // trigger gives 40/s, or 8 particles per second.
            if (boostPullbackTimer < BoostPullbackTime)
                thrustSparkle += BoostFakeThrust * (float)time;
            else
                thrustSparkle += thrustStrength * MaximumThrust * (float)time;

            // 1 during the half-second after a hit, 0.5 while NotifyDying has fired since the last
            // Update, else 0.
            float feedbackTarget = 0;
            if (feedbackCountdown > 0)
                feedbackTarget = 1;
            else if (feedbackContinuous)
                feedbackTarget = FeedbackContinuousStrength;
            if (feedbackTarget > feedbackStrength)
                feedbackStrength = Math.Min(feedbackStrength + (float)time * FeedbackUpRate, feedbackTarget);
            else
                feedbackStrength = Math.Max(feedbackStrength - (float)time * FeedbackDownRate, feedbackTarget);
            if (feedbackContinuous)
                damageSound = Math.Min(damageSound + (float)time * DamageSoundRate, 1);
            else
                damageSound = Math.Max(damageSound - (float)time * DamageSoundRate, 0);

            float healthVisibleTarget = 0;
            if (feedbackTarget > 0)
                healthVisibleTarget = 1;
            else if (healthCountdown > 0)
                healthVisibleTarget = 1;
            // Rising snaps in at 10 per second and re-arms a 2.5 s hold. Only after the hold runs
            // out does the bar fade at 2 per second.
            if (healthVisibleTarget > healthVisible)
            {
                healthVisibleCooldown = HealthVisibleCooldownTime;
                healthVisible = Math.Min(healthVisible + (float)time * HealthVisibleUpRate, healthVisibleTarget);
            }
            else
            {
                healthVisibleCooldown = Math.Max(healthVisibleCooldown - (float)time, 0);
                if (healthVisibleCooldown <= 0)
                    healthVisible = Math.Max(healthVisible - (float)time * HealthVisibleDownRate, healthVisibleTarget);
            }

            bool isWeight = weaponEffects[Weapon.Weight] > 0;
            bool isMagnet = weaponEffects[Weapon.Magnet] > 0;
            if (IsBubble)
                bubbleVisible = Math.Min(bubbleVisible + (float)time * WeaponRate, 1);
            else
                bubbleVisible = Math.Max(bubbleVisible - (float)time * WeaponRate, 0);
            if (isWeight)
                weightVisible = Math.Min(weightVisible + (float)time * WeaponRate, 1);
            else
                weightVisible = Math.Max(weightVisible - (float)time * WeaponRate, 0);
            if (isMagnet)
                magnetVisible = Math.Min(magnetVisible + (float)time * WeaponRate, 1);
            else
                magnetVisible = Math.Max(magnetVisible - (float)time * WeaponRate, 0);

            // Cleared after being read, so continuous damage feedback persists only while
            // NotifyDying keeps being called between Updates. Inversion is likewise rebuilt from
            // the active weapons each frame.
            feedbackContinuous = false;
            Vector2 extraForce = Vector2.Zero;
            float targetRadius = Radius;
            invertControls = false;
            // Each active effect loses this frame's time and still applies its force, inversion
            // and radius change for the frame in which it expires.
            for (int i = 0; i < Weapon.Weapons.Length; i++)
            {
                if (weaponEffects[i] > 0)
                {
                    weaponEffects[i] = Math.Max(weaponEffects[i] - (float)time, 0);
                    extraForce += Weapon.Weapons[i].ApplyForce(this);
                    invertControls = invertControls || Weapon.Weapons[i].InvertControls();
                    targetRadius += Weapon.Weapons[i].ChangeRadius();
                }
            }

            // The radius goes to zero as despawnTimer reaches 1.
            targetRadius *= 1 - despawnTimer;

            // Gravity is applied here as a force rather than left to the world, so gravity,
            // pullback and weapon forces all land before the next physics step.
            ApplyGravity();
            ApplyPullback((float)time);
            body.ApplyForce(extraForce, body.GetWorldCenter());

            if (circle._radius != targetRadius)
                circle._radius = targetRadius;

            // The drawn scale chases the collision scale at 5 per second. A weapon doubling the
            // radius takes 0.2 s to show fully.
            float targetScale = targetRadius / Radius;
            if (visibleScale != targetScale)
                visibleScale += MathHelper.Clamp(targetScale - visibleScale, -ScaleRate * (float)time, ScaleRate * (float)time);

            // Repairs a target that left or was self. The last held weapon is kept for the arrow
            // so it can fade out after firing.
            EnsureValidTarget();
            if (weapon != null)
                targetArrowWeapon = weapon;
            Avatar targetAvatar = Globals.Session.Avatars[target];
            // After the player changes target, the arrow fades out at 10 per second. Once it
            // reaches zero, targetArrowTarget snaps to the new target and the arrow fades back in.
            bool isTargetVisible = weapon != null && target != index && targetAvatar != null && targetAvatar.IsActive && targetArrowTarget == target;
            if (isTargetVisible)
                targetArrowVisible = Math.Min(1, targetArrowVisible + (float)time * TargetArrowRate);
            else
                targetArrowVisible = Math.Max(0, targetArrowVisible - (float)time * TargetArrowRate);
            if (targetArrowVisible == 0)
                targetArrowTarget = target;

            float force = 0;
            // Sums, over each pair of contacts, the positive part of one contact vector dotted
            // with the negated other. Only opposing pushes add up. Example: impulses of 40 and 30
            // along opposite normals give 1200, above the 1000 threshold.
            for (ContactEdge edge = body.GetContactList(); edge != null; edge = edge.Next)
            {
                Vector2 first = GetContactForce(edge);
                for (ContactEdge inner = edge.Next; inner != null; inner = inner.Next)
                {
                    Vector2 second = GetContactForce(inner);
                    force += Math.Max(0, Vector2.Dot(first, -second));
                }
            }

            // The squeeze must exceed the threshold continuously; one frame below resets the
            // timer, and more than 0.2 s above zeroes health.
            if (force > CompressiveStrength)
                crushedTime += (float)time;
            else
                crushedTime = 0;
            if (crushedTime > MaxCrushedTime)
            {
                Globals.AudioService.PlaySound(Position, "Crushed");
                health = 0;
                crushedTime = 0;
            }

            // Silences damage and thrust audio for a dead avatar before the audio update below.
            if (health <= 0)
            {
                damageSound = 0;
                thrustStrength = 0;
            }

            Globals.AudioService.UpdateAvatar(Index, Position, Velocity, DamageSound, ThrustStrength);

            // Runs once per death because despawning is set here. It flags the explosion for
            // Render, counts the death and vibrates the pad.
            if (!despawning && !IsPracticeDummy && health <= 0)
            {
                crushExplosion = true;
                despawning = true;
                deathCount++;
                if (controller != null)
                    controller.Vibrate(1, 1, 0.8f);
            }
            if (despawning && despawnTimer >= 1)
                Despawn();
        }

        /// <summary>
        /// Caps speed at TranslationLimit per step without changing direction. Example: at 1/60 s a
        /// velocity of (60,0) becomes (45,0).
        /// </summary>
        public void LimitSpeed(double time)
        {
            if (body == null)
                return;

            float maximum = TranslationLimit / (float)time;
            float maxSquared = maximum * maximum;

            Vector2 velocity = body.GetLinearVelocity();
            if (velocity.LengthSquared() > maxSquared)
                body.SetLinearVelocity(Vector2.Normalize(velocity) * maximum);
        }

        /// <summary>
        /// Uses the controller passed in, not the field, and returns true on every path. Pause is
        /// checked before the station-keeping exit, so a station-keeping avatar can still pause.
        /// </summary>
        public bool Input(Controller controller)
        {
            if (body == null)
                return true;

            // Handle pausing first
            if (controller.WasPressed(Buttons.Start))
                Globals.Session.RequestPause(this, controller);

            if (stationKeeping)
                return true;

            // Rotation
            float rotationInput = 0;
            // A nonzero left stick overrides the D-pad. Stick X is negated, so pushing right gives
            // negative input, matching D-pad right = -1.
            if (controller.State.ThumbSticks.Left != Vector2.Zero)
                rotationInput = -controller.State.ThumbSticks.Left.X;
            else
            {
                if (controller.State.IsButtonDown(Buttons.DPadLeft))
                    rotationInput = 1;
                else if (controller.State.IsButtonDown(Buttons.DPadRight))
                    rotationInput = -1;
            }
            if (invertControls)
                rotationInput = -rotationInput;
            ApplyRotation(rotationInput);

            Vector2 thrust = GetThrustDirection();

            // Boost
            if (controller.WasPressed(Buttons.A) && boostTimer == 0)
                ApplyBoost(thrust);

            // Thrust
            if (controller.State.IsButtonDown(Buttons.LeftTrigger))
                ApplyThrust(thrust, controller.State.Triggers.Left);
            else
                thrustStrength = 0;

            // Target selection
            if (controller.WasPressed(Buttons.LeftShoulder) || controller.WasPressed(Buttons.X))
            {
                Globals.AudioService.PlayAvatarSound(Index, "Target_Select");
                // Adding the count before subtracting keeps the modulo non-negative. With 4
                // avatars, target 0 becomes 3. Landing on self or an empty slot is repaired by
                // EnsureValidTarget.
                target = (target + Globals.AvatarCount - 1) % Globals.AvatarCount;
            }
            if (controller.WasPressed(Buttons.RightShoulder) || controller.WasPressed(Buttons.B))
            {
                Globals.AudioService.PlayAvatarSound(Index, "Target_Select");
                target = (target + 1) % Globals.AvatarCount;
            }

            // Attack
            if (controller.WasPressed(Buttons.RightTrigger))
            {
                // The shot needs a held weapon and an active opponent. The weapon is consumed only
                // when the shot goes out.
                EnsureValidTarget();
                Avatar toTarget = Globals.Session.Avatars[target];
                if (weapon != null && target != index && toTarget != null && toTarget.IsActive)
                {
                    // Check for multiplayer stats
                    if (Globals.Session.LevelInfo.LevelType == LevelType.Multiplayer && !Globals.Session.IsSinglePlayer)
                    {
                        opponentsAttacked.Add(toTarget.Index);
                        // AwardMedal is called on every shot made while the condition holds.
                        if (opponentsAttacked.Count >= 3)
                            Globals.Session.AwardMedal(this, MedalName.MpAttackedEveryone);
                        attacksUsedOnOpponent[toTarget.Index].Add(weapon.Index);
                        if (attacksUsedOnOpponent[toTarget.Index].Count >= Weapon.Weapons.Length)
                            Globals.Session.AwardMedal(this, MedalName.MpUsedAllWeapons);
                    }

                    toTarget.NotifyWeapon(this, weapon);
                    weapon = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the body at the given position and resets per-life state. Checkpoints, gate and
        /// death counts, target, hasBoosted and the medal tracking are left as they were.
        /// </summary>
        public void Spawn(Vector2 position)
        {
            CircleShape cs = new CircleShape();
            cs._radius = Radius;

            BodyDef def = new BodyDef();
            def.type = BodyType.Dynamic;
            def.position = position;
            body = physics.CreateBody(def);

            FixtureDef fd = new FixtureDef();
            fd.shape = cs;
            fd.density = Density;
            fd.restitution = Restitution;
            fd.userData = this;
            fd.filterCategory = CollisionFilter.Player;
            body.CreateFixture(fd);

            // Update's radius edits act on this reference, taken from the fixture rather than from
            // cs.
            circle = (CircleShape)body.GetFixtureList().GetShape();

            // Reset here so that respawning starts from a clean state
            boostTimer = 0;
            boostPullback = 0;
            boostPullbackTimer = 0;
            boostPullbackDirection = Vector2.Zero;

            invulnerableTimer = InvulnerableTime;
            health = MaximumHealth;
            despawning = false;
            despawnTimer = 0;
            weapon = null;
            Array.Clear(weaponEffects, 0, weaponEffects.Length);

            feedbackContinuous = false;
            feedbackCountdown = 0;
            thrustStrength = 0;
            healthDisplay = 1;
            boostVisible = 0;
            healthVisible = 0;
            feedbackStrength = 0;
            damageSound = 0;
            crushExplosion = false;
            targetArrowVisible = 0;
            targetArrowTarget = target;
            bubbleVisible = 0;
            weightVisible = 0;
            magnetVisible = 0;

            thrustSparkle = 0;
        }

        /// <summary>
        /// Does nothing to the world when there is no body. It always zeroes the avatar's audio and
        /// stops vibration. Station keeping is not cleared.
        /// </summary>
        public void Despawn()
        {
            if (body != null)
            {
                physics.DestroyBody(body);
                body = null;
            }
            Globals.AudioService.UpdateAvatar(Index, Vector2.Zero, Vector2.Zero, 0, 0);
            if (controller != null)
                controller.KillVibration();
        }

        /// <summary>
        /// The current position becomes the hover anchor. Nothing happens while despawned.
        /// </summary>
        public void StartStationKeeping()
        {
            if (body != null)
            {
                stationKeepingPosition = body.Position;
                stationKeeping = true;
            }
        }

        public void StopStationKeeping()
        {
            stationKeeping = false;
        }

        /// <summary>
        /// Circle overlap test using the current, possibly weapon-changed, radius. Touching counts
        /// as overlap. Requires a body.
        /// </summary>
        public bool TestCircle(Vector2 centre, float radius)
        {
            Vector2 position = body.GetWorldCenter() - centre;
            float radiusSum = circle._radius + radius;
            return position.LengthSquared() <= radiusSum * radiusSum;
        }

        /// <summary>
        /// True only when the whole circle lies inside the box, which is shrunk by the radius on
        /// every side.
        /// </summary>
        public bool InsideAABB(AABB aabb)
        {
            Vector2 pos = body.GetWorldCenter();
            return pos.X >= aabb.lowerBound.X + circle._radius && pos.X <= aabb.upperBound.X - circle._radius
                && pos.Y >= aabb.lowerBound.Y + circle._radius && pos.Y <= aabb.upperBound.Y - circle._radius;
        }

        /// <summary>
        /// Replaces any held weapon. When none was held, the arrow target is synced so the arrow
        /// appears on the current target at once.
        /// </summary>
        public void NotifyGate(Gate g)
        {
            if (weapon == null)
                targetArrowTarget = target;
            weapon = g.Weapon;
            gateCount++;
        }

        /// <summary>
        /// Health can go below zero here. Update handles the death on its next call.
        /// </summary>
        public void NotifyHit(float damage)
        {
            if (invulnerableTimer <= 0)
            {
                if (controller != null)
                    controller.Vibrate(1, 1, FeedbackCountdownTime);
                health -= damage;
                invulnerableTimer = InvulnerableTime;
                feedbackCountdown = FeedbackCountdownTime;
            }
        }

        /// <summary>
        /// Damage arrives without invulnerability. The light pulse fires only while health has not
        /// yet gone negative.
        /// </summary>
        public void NotifyDying(float damage)
        {
            if (health >= 0 && controller != null)
                controller.Vibrate(0.3f, 0.3f, 0.1f);
            health -= damage;
            feedbackContinuous = true;
        }

        /// <summary>
        /// Clamped to maximum; keeps the health bar up for 1 s.
        /// </summary>
        public void NotifyHealth(float amount)
        {
            health = Math.Min(MaximumHealth, health + amount);
            healthCountdown = HealthCountdownTime;
        }
        
        /// <summary>
        /// Counts only in multiplayer with more than one player. The medal check compares against
        /// the level's total health pickups.
        /// </summary>
        public void NotifyHealthPickup()
        {
            if (Globals.Session.LevelInfo.LevelType == LevelType.Multiplayer && !Globals.Session.IsSinglePlayer)
            {
                healthPickups++;
                if (healthPickups >= Globals.Level.Healths.Count)
                    Globals.Session.AwardMedal(this, MedalName.MpAllHealthPacks);
            }
        }

        /// <summary>
        /// Zeroes velocity, then applies a random impulse of 0..10 at an angle in [0, π). The Y
        /// component is therefore never negative.
        /// </summary>
        public void NotifyStop()
        {
            body.SetLinearVelocity(Vector2.Zero);
            float angle = (float)Globals.Random.NextDouble() * MaximumAngularVelocity;
            float amount = (float)Globals.Random.NextDouble() * MaxStopImpulse;
            body.ApplyLinearImpulse(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * amount, body.GetWorldCenter());
        }

        /// <summary>
        /// The victim always hears the sound, and for a teleport the shooter does too. The timer
        /// and BeginEffect use the shared instance at w.Index, not w itself.
        /// </summary>
        public void NotifyWeapon(Avatar shooter, Weapon w)
        {
            Globals.AudioService.PlayAvatarSound(Index, w.Sound);
            if (w is WeaponTeleport)
                Globals.AudioService.PlayAvatarSound(shooter.Index, w.Sound);

            weaponEffects[w.Index] = w.Duration;
            Weapon.Weapons[w.Index].BeginEffect(shooter, this);
        }

        /// <summary>
        /// The index is not range-checked against the level's checkpoint count.
        /// </summary>
        public CheckpointAward GetCheckpoint(int checkpoint)
        {
            return checkpoints[checkpoint];
        }

        public void SetCheckpoint(int index, CheckpointAward award)
        {
            checkpoints[index] = award;
        }

        public void KillVelocity()
        {
            body.SetLinearVelocity(Vector2.Zero);
        }

        /// <summary>
        /// Only awake bodies get gravity, so a sleeping body is not woken by it.
        /// </summary>
        private void ApplyGravity()
        {
            if (body.IsAwake())
                body.ApplyForce(Globals.Gravity * body.GetMass(), body.GetWorldCenter());
        }

        /// <summary>
        /// Sets angular velocity directly, not torque. Past the range, only input turning back is
        /// kept. Example: an angle of 1.1 &gt; 1.047 clips positive input to 0.
        /// </summary>
        private void ApplyRotation(float input)
        {
            if (body.GetAngle() < -RotationRange)
                input = Math.Max(input, 0);
            if (body.GetAngle() > RotationRange)
                input = Math.Min(input, 0);

            body.SetAngularVelocity(input * MaximumAngularVelocity);
        }

        /// <summary>
        /// Rotates (0,1) about Z by the body angle. An angle of 0 gives (0,1).
        /// </summary>
        private Vector2 GetThrustDirection()
        {
            Vector2 thrust = new Vector2(0, 1);
            Quaternion rotation = Quaternion.CreateFromYawPitchRoll(0, 0, body.GetAngle());
            Vector2.Transform(ref thrust, ref rotation, out thrust);
            return thrust;
        }

        /// <summary>
        /// Zeroing velocity first makes every boost give the same speed: 60 / mass, about 19 for
        /// mass π. The pullback is aimed opposite the boost.
        /// </summary>
        private void ApplyBoost(Vector2 direction)
        {
            hasBoosted = true;
            Globals.AudioService.PlayAvatarSound(Index, "Boost");
            body.SetLinearVelocity(Vector2.Zero);
            body.ApplyLinearImpulse(direction * BoostImpulse, body.GetWorldCenter());
            boostTimer = BoostRechargeTime;
            boostPullback = BoostPullback;
            boostPullbackTimer = 0;
            boostPullbackDirection = -direction;
        }

        private void ApplyThrust(Vector2 direction, float input)
        {
            body.ApplyForce(direction * input * MaximumThrust, body.GetWorldCenter());
            thrustStrength = input;
        }

        /// <summary>
        /// After the 0.5 s delay it spends 30 / 0.5 = 60 per second (1 per frame at 60 fps). It
        /// pushes back only while the body still moves along the boost direction, and drops the
        /// remaining budget once it no longer does.
        /// </summary>
        private void ApplyPullback(float time)
        {
            if (boostPullback > 0 && boostPullbackTimer > BoostPullbackDelay)
            {
                float delta = Math.Min(boostPullback, BoostPullback * time / BoostPullbackTime);
                boostPullback -= delta;
                if (Vector2.Dot(body.GetLinearVelocity(), boostPullbackDirection) < 0)
                    body.ApplyLinearImpulse(boostPullbackDirection * delta, body.GetWorldCenter());
                else
                    boostPullback = 0;
            }
        }

        /// <summary>
        /// Scans from the current target onward and takes the first active avatar that is not this
        /// one. When there is none, the target is left unchanged.
        /// </summary>
        private void EnsureValidTarget()
        {
            for (int i = 0; i < Globals.Session.Avatars.Count; i++)
            {
                int current = (target + i) % Globals.Session.Avatars.Count;
                Avatar avatar = Globals.Session.Avatars[current];
                if (avatar != null && avatar.IsActive && avatar != this)
                {
                    target = current;
                    break;
                }
            }
        }

        /// <summary>
        /// World contact normal scaled by the summed normal impulse of its one or two manifold
        /// points. Zero when the contact is not touching.
        /// </summary>
        private Vector2 GetContactForce(ContactEdge edge)
        {
            Contact contact = edge.Contact;
            if (!contact.IsTouching())
                return Vector2.Zero;
            Manifold manifold;
            contact.GetManifold(out manifold);
            WorldManifold worldManifold;
            contact.GetWorldManifold(out worldManifold);
            if (manifold._pointCount == 1)
                return worldManifold._normal * manifold._points[0].NormalImpulse;
            else
                return worldManifold._normal * (manifold._points[0].NormalImpulse + manifold._points[1].NormalImpulse);
        }

        /// <summary>
        /// Drains the sparkle count into particles behind the avatar, and plays the death particle
        /// once after Update flags it.
        /// </summary>
        public void Render(Camera camera)
        {
            while (thrustSparkle > ThrustPerSparkle)
            {
                thrustSparkle -= ThrustPerSparkle;
                Vector2 p = Position - Direction * Radius * VisibleScale * SparkleDistance;
                RenderParticleTrigger.Render(camera, color.ParticleBoost, p);
            }
            if (crushExplosion)
            {
                RenderParticleTrigger.Render(camera, color.ParticleDeath, Position);
                crushExplosion = false;
            }
        }

        /// <summary>
        /// For an avatar pair, the lower index plays the shared impact sound and returns. The
        /// higher index falls through to a random generic impact sound.
        /// </summary>
        public void BeginContact(Contact contact, Fixture fixture, IContactNotify other)
        {
            Avatar avatar = (other as Avatar);
            if (avatar != null && Index < avatar.Index)
            {
                Globals.AudioService.PlaySound(Position, "Player_to_Player_impact");
                return;
            }
            if (!(other is Bumper)) // Bumpers have their own sound
            {
                string sound = impactSounds[Globals.Random.Next(impactSounds.Length)];
                Globals.AudioService.PlaySound(Position, sound);
            }
        }

        public void EndContact(Contact contact, Fixture fixture, IContactNotify other)
        {
        }

        public void PreSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
        }

        public void PostSolve(Contact contact, Fixture fixture, IContactNotify other)
        {
        }
    }
}
