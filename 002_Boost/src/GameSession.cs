/*
 * Runs one play session of a level: it owns the Box2D world, the avatar slots, the scrolling
 * screen border and the lobby border, and drives them each frame through Update and Render. A
 * session is constructed, avatars are added or spawned from the lobby, and StartGame removes the
 * lobby border. From then on Update advances the border, the level, respawns and physics until
 * GameOver. Checkpoint callbacks record per-avatar awards, schedule respawns and change the
 * background colors. GameOver turns those awards into sorted GameResults and medals, using state
 * shared through Globals such as the current level, audio, interface and storage.
 */
using System;
using System.Collections.Generic;
using Boost.Engine;
using Boost.Engine.Lifetime;
using Boost.Engine.Calculate;
using Boost.Engine.Rendering;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Boost
{
    class GameSession : IDisposable
    {
        const float SpawnSeparation = 4f;
        /// <summary>
        /// DeveloperSkip advances the world by 25 times the requested time, in steps of at most
        /// MaxUpdateStep seconds each.
        /// </summary>
        const double FastForwardFactor = 25;
        const double MaxUpdateStep = 0.2f;
        /// <summary>
        /// RespawnTime is the delay after a checkpoint before dead avatars return. EndCountdown is
        /// how long a Trial or Credits level keeps running once the border reaches its end.
        /// </summary>
        const float RespawnTime = 3f;
        const float EndCountdown = 7f;

        /// <summary>
        /// Multiplayer spawn positions relative to the border, used in order and cycled, so a fifth
        /// player reuses the first offset.
        /// </summary>
        readonly Vector2[] spawnOffsets =
        {
            new Vector2(2, 0),
            new Vector2(-2, 0),
            new Vector2(0, 2),
            new Vector2(0, -2)
        };

        LevelInfo levelInfo;
        RenderDebug2D d;

        Box2D.XNA.World physics;

        Avatar[] avatars;

        ScreenBorder screenBorder;
        CubeBorder lobbyBorder;

        bool isSinglePlayer;
        bool isGameStarted;
        bool isGameOver;
        bool isPaused;
        bool isTutorial;

        int bgIndex;

        /// <summary>
        /// Holds the checkpoints the border camera has passed and the checkpoints an avatar touched
        /// first. The size of each set before an add gives the award index of the next checkpoint.
        /// </summary>
        HashSet<Checkpoint> reachedCheckpoints;
        HashSet<Checkpoint> wonCheckpoints;

        /// <summary>
        /// While respawnTimer is above zero, the avatars listed in respawnAvatars wait to reappear
        /// at respawnCheckpoint.
        /// </summary>
        float respawnTimer;
        Checkpoint respawnCheckpoint;
        Set32 respawnAvatars;

        float atEndCountdown;

        GameResults results;


        public LevelInfo LevelInfo { get { return levelInfo; } }
        public IList<Avatar> Avatars { get { return avatars; } }
        public bool IsSinglePlayer { get { return isSinglePlayer; } }
        public bool IsTutorial { get { return isTutorial; } }
        public Difficulty Difficulty { get { return LevelInfo.Difficulty; } }

        public ScreenBorder ScreenBorder { get { return screenBorder; } }
        public GameResults Results { get { return results; } }


        public GameSession(LevelInfo info)
        {
            levelInfo = info;

            reachedCheckpoints = new HashSet<Checkpoint>();
            wonCheckpoints = new HashSet<Checkpoint>();

            atEndCountdown = EndCountdown;

            // The debug renderer must exist before BuildPhysics runs, because BuildPhysics hands
            // it to the world's debug draw.
            d = new RenderDebug2D();
            d.SetContent(Globals.BatchA.DebugEffect);

            if (levelInfo.BgColors != null)
            {
                Globals.Level.SetBgColors(levelInfo.BgColors[0]);
            }

            BuildPhysics();

            // Practice cube levels count as tutorial rather than single player, even when the
            // level is not multiplayer.
            isSinglePlayer = !levelInfo.IsMultiplayer && (levelInfo.LevelType != LevelType.PracticeCube);
            isTutorial = levelInfo.LevelType == LevelType.PracticeCube;
        }


        public void Dispose()
        {
            foreach (Avatar a in avatars)
                if (a != null)
                    a.Despawn();

            SafeDispose.Dispose(ref d);
            SafeDispose.Dispose(ref lobbyBorder);
        }


        public static void KillSession()
        {
            // Teardown is deferred to the interface's SetWhenActive callback instead of running
            // immediately.
            Globals.Interface.SetWhenActive(Session_KillSession);
        }


        static void Session_KillSession()
        {
            SafeDispose.Dispose(ref Globals.Session);
            SafeRelease.Release(ref Globals.Level);
        }


        void BuildPhysics()
        {
            // Creates a zero-gravity world; the second argument lets resting bodies sleep.
            physics = new Box2D.XNA.World(Vector2.Zero, true);

            physics.DebugDraw = new PhysicsDebugDraw(d);
            physics.ContactListener = new ContactListener();
            physics.ContinuousPhysics = false;

            // Collision filtering is set up before the level adds its bodies to this world.
            CollisionFilter.SetupCollision(physics);

            Globals.Level.BuildPhysics(physics);

            // A new slot array replaces any earlier one, so old avatars must be despawned first,
            // as Reset does.
            avatars = new Avatar[Globals.AvatarCount];

            screenBorder = new ScreenBorder(physics, Globals.Level);

            SafeDispose.Dispose(ref lobbyBorder);

            {
                // The lobby border is placed at the screen border's position. Any earlier lobby
                // border is disposed just above, so only one exists at a time.
                Vector2 o = screenBorder.Position;
                Rectangle inner = new Rectangle(128, 72, 1024, 576);

                lobbyBorder = new CubeBorder(physics, o, inner);
            }
        }


        public AvatarColor GetUnusedColor()
        {
            // Returns the first color in AvatarColor.Colors order that no slot holds, or null when
            // every color is taken.
            foreach (AvatarColor color in AvatarColor.Colors)
            {
                bool colorUsed = false;

                for (int i = 0; i < avatars.Length; i++)
                {
                    if (avatars[i] != null && 
                        avatars[i].AvatarColor == color)
                    {
                        colorUsed = true;
                        break;
                    }
                }

                if (!colorUsed)
                {
                    return color;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns null when no color is free, leaving every slot untouched.
        /// </summary>
        public Avatar AddAvatar()
        {
            AvatarColor color = GetUnusedColor();

            if (color != null)
            {
                return AddAvatar(color);
            }

            return null;
        }


        public Avatar AddAvatar(AvatarColor color)
        {
            // Default spawn point sits 7.03125 below the border position in y.
            return AddAvatar(color, new Vector2(0, -7.03125f));
        }


        public Avatar AddAvatar(AvatarColor color, Vector2 offset)
        {
            // Takes the first empty slot, so the slot index becomes the avatar's index. Returns
            // null when all Globals.AvatarCount slots are full.
            for (int i = 0; i < avatars.Length; i++)
            {
                if (avatars[i] == null)
                {
                    avatars[i] = new Avatar(physics, i, color);
                    // The spawn point is relative to the border position, so it follows the
                    // scrolling view.
                    avatars[i].Spawn(screenBorder.Position + offset);

                    return avatars[i];
                }
            }

            return null;
        }


        /// <summary>
        /// Frees the slot so a later AddAvatar can reuse it; an already empty slot is left as it
        /// is.
        /// </summary>
        public void DropOut(int index)
        {
            if (avatars[index] != null)
            {
                avatars[index].Despawn();
                avatars[index] = null;
            }
        }


        public void SpawnAvatars()
        {
            LobbyData lobby = levelInfo.Lobby;

            int spawnIndex = 0;

            // Lobby entry i keeps controller i, while its avatar lands in the first free session
            // slot, so the two indices need not match.
            for (int i = 0; i < lobby.Players.Length; i++)
            {
                if (lobby.Players[i].Present)
                {
                    Vector2 offset;

                    if (isSinglePlayer)
                    {
                        offset = Vector2.Zero;
                    }
                    else
                    {
                        offset = spawnOffsets[spawnIndex];
                        spawnIndex++;
                        spawnIndex %= spawnOffsets.Length;
                    }

                    Avatar avatar = AddAvatar(lobby.Players[i].AvatarColor, offset);

                    avatar.SetController(Globals.Controllers[i]);
                    avatar.StartStationKeeping();

                    // Stored on the lobby entry so that CalculateResults can find the avatar
                    // later.
                    lobby.Players[i].Avatar = avatar;
                }
            }
        }


        public void DeveloperSkip(double time)
        {
            // Fast-forwarding happens only in the lobby, before StartGame.
            if (isGameStarted)
            {
                return;
            }

            // For example, a time of 0.1 gives 2.5 seconds: 12 full steps of 0.2 seconds, then a
            // final step of about 0.1 seconds.
            double remainingTime = time * FastForwardFactor;
            int fullSteps = (int)Math.Floor(remainingTime / MaxUpdateStep);

            for (int s = 0; s < fullSteps; s++)
            {
                screenBorder.Update(MaxUpdateStep);
                Globals.Level.Update(MaxUpdateStep);

                physics.Step((float)MaxUpdateStep, 10, 10);

                remainingTime -= MaxUpdateStep;
            }

            screenBorder.Update(remainingTime);
            Globals.Level.Update(remainingTime);

            physics.Step((float)remainingTime, 10, 10);

            screenBorder.Freeze();
            Globals.Level.Freeze();
        }


        public void DeveloperReset()
        {
            if (isGameStarted)
            {
                return;
            }

            screenBorder.Reset();
            Globals.Level.Reset();
        }


        /// <summary>
        /// Returns the session to its pre-start state. Slots are cleared before BuildPhysics
        /// replaces the array, the level and border are reset, and the award sets and respawn state
        /// are emptied. Lobby players are then respawned into a fresh world.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                if (avatars[i] != null)
                {
                    avatars[i].Despawn();
                    avatars[i] = null;
                }
            }
            
            screenBorder.Reset();
            Globals.Level.Reset();

            bgIndex = 0;

            if (levelInfo.BgColors != null)
            {
                Globals.Level.SetBgColors(levelInfo.BgColors[0]);
            }

            reachedCheckpoints.Clear();
            wonCheckpoints.Clear();

            respawnTimer = 0;
            respawnCheckpoint = null;
            respawnAvatars.Clear();

            atEndCountdown = EndCountdown;

            BuildPhysics();

            // BuildPhysics has just created a new lobby border; disposing it here means a reset
            // session starts without one.
            SafeDispose.Dispose(ref lobbyBorder);

            SpawnAvatars();
            
            // SpawnAvatars starts station keeping on every avatar it creates; after a reset it is
            // switched off at once.
            foreach (Avatar avatar in avatars)
                if (avatar != null)
                    avatar.StopStationKeeping();

            isGameStarted = false;
            isGameOver = false;
        }


        public void StartGame()
        {
            // Runs once; later calls do nothing until Reset clears isGameStarted.
            if (isGameStarted == false)
            {
                isGameStarted = true;

                SafeDispose.Dispose(ref lobbyBorder);

                // Avatars that are still inactive and listed for respawn when play starts are
                // placed at the border position.
                foreach (Avatar a in avatars)
                    if (a != null)
                        if (a.IsActive == false)
                            if (respawnAvatars.Contains(a.Index))
                                a.Spawn(screenBorder.Position);

                if (!isTutorial)
                {
                    Globals.AudioService.PlayLevelMusic(levelInfo.Music);
                    Globals.AudioService.PauseLevelMusic(false, false);
                }

            }
        }


        public void RequestPause(Avatar avatar, Controller controller)
        {
            // Pause requests reach the game only after StartGame.
            if (isGameStarted)
            {
                Globals.Game.SessionPause(controller);
            }
        }


        public void Pause(bool pauseMusic, bool pauseOngoing)
        {
            isPaused = true;

            if (pauseMusic)
            {
                Globals.AudioService.PauseLevelMusic(true, pauseOngoing);
            }
        }


        public void UnPause()
        {
            isPaused = false;

            // Music resumes whether or not Pause stopped it.
            Globals.AudioService.PauseLevelMusic(false, false);
        }


        public void Update(double time)
        {
            // While paused nothing advances, physics included.
            if (isPaused)
            {
                return;
            }

            if (isGameStarted)
            {
                screenBorder.Update(time);
                Globals.Level.Update(time);

                // The countdown clamps at zero, and the respawn runs only in the update where the
                // countdown first reaches zero.
                if (respawnTimer > 0)
                {
                    respawnTimer = Math.Max(respawnTimer - (float)time, 0f);

                    if (respawnTimer <= 0)
                    {
                        // Count dead avatars:

                        int deadCount = 0;

                        // The dead count is taken first so that each respawn point can be chosen
                        // knowing how many avatars are being placed.
                        foreach (Avatar avatar in avatars)
                            if (avatar != null)
                                if (avatar.IsActive == false)
                                    deadCount++;

                        // Spawn dead avatars at the current checkpoint:

                        {
                            int deadIndex = 0;
                            foreach (Avatar avatar in avatars)
                                if (avatar != null)
                                    if (avatar.IsActive == false)
                                    {
                                        // Listing these avatars makes CheckpointAvatar ignore them
                                        // when they touch respawnCheckpoint, so respawning there
                                        // earns no award.
                                        respawnAvatars.Add(avatar.Index);
                                        avatar.Spawn(respawnCheckpoint.GetRespawnPoint(deadCount, deadIndex++));
                                    }
                        }
                    }
                }
            }

            {
                // Survivors are counted on every update, even before StartGame. Practice dummies
                // do not count, so a session whose only active avatars are dummies ends.
                int survivors = 0;

                foreach (Avatar avatar in avatars)
                {
                    if (avatar != null)
                    {
                        avatar.Update(time);

                        if (isTutorial)
                        {
                            // In the tutorial, a dead avatar reappears at the border position at
                            // once.
                            if (!avatar.IsActive)
                            {
                                avatar.Spawn(screenBorder.Position);
                            }
                        }

                        if (avatar.IsActive && (!avatar.IsPracticeDummy))
                        {
                            survivors++;
                        }
                    }
                }

                // GameOver guards against repeats, so calling it again on later updates has no
                // further effect.
                if (survivors == 0)
                {
                    GameOver();
                }
            }

            // In Trial and Credits levels the session ends EndCountdown seconds after the border
            // reports AtEnd. The countdown is not restored if AtEnd later turns false.
            if ((levelInfo.LevelType == LevelType.Trial) || (levelInfo.LevelType == LevelType.Credits))
            {
                if (screenBorder.AtEnd)
                {
                    atEndCountdown = Math.Max(0, atEndCountdown - (float)time);

                    if (atEndCountdown <= 0)
                    {
                        GameOver();
                    }
                }
            }

            // Speed limits are applied before the physics step, which runs even before StartGame.
            foreach (Avatar avatar in avatars)
                if (avatar != null)
                    avatar.LimitSpeed(time);

            physics.Step((float)time, 10, 10);
        }


        public void Render(double time)
        {
            // A new camera is taken each frame from the border's current position and zoom.
            Camera camera = Camera.MakeCamera(screenBorder.Position, screenBorder.Zoom);

            RenderGameplay renderGameplay = RenderGameplay.MakeRenderGameplay(Globals.Level, camera, Color.White * Globals.Interface.GetGameplayAlpha());

            for (int i = 0; i < avatars.Length; i++)
            {
                if (avatars[i] != null)
                {
                    if (avatars[i].IsActive)
                    {
                        renderGameplay.AddAvatar(i, avatars[i]);
                        avatars[i].Render(camera);
                    }
                }
            }

            // Drawing order is the gameplay pass, then awake level objects, then particles, then
            // the camera buffer.
            Services.RenderingService.Render(renderGameplay);

            Globals.Level.RenderAwake(camera);

            RenderParticles.Render(camera, time);

            Services.RenderingService.Render(camera);
        }


        public void CheckpointCamera(Checkpoint checkpoint)
        {
            // Only sessions that are not single player react to the camera passing a checkpoint.
            // Single player advances its background in CheckpointAvatar instead.
            if (isSinglePlayer == false)
            {
                if (reachedCheckpoints.Contains(checkpoint) == false)
                {
                    bgIndex++;

                    if (levelInfo.BgColors != null &&
                        bgIndex < levelInfo.BgColors.Length)
                    {
                        Globals.Level.SetBgColors(levelInfo.BgColors[bgIndex]);
                    }

                    // This checkpoint's position in reach order: 0 for the first one reached, 1
                    // for the second, and so on.
                    int checkpointIndex = reachedCheckpoints.Count;

                    reachedCheckpoints.Add(checkpoint);

                    respawnAvatars.Clear();

                    foreach (Avatar avatar in avatars)
                    {
                        if (avatar != null)
                        {
                            if (avatar.IsActive == false)
                            {
                                // An avatar that is inactive when a checkpoint is first reached
                                // gets Dead on this and every earlier checkpoint still marked
                                // NotYet, so awards it already has are kept.
                                for (int i = 0; i <= checkpointIndex; i++)
                                {
                                    if (avatar.GetCheckpoint(i) == CheckpointAward.NotYet)
                                    {
                                        avatar.SetCheckpoint(i, CheckpointAward.Dead);
                                    }
                                }

                                respawnAvatars.Add(avatar.Index);
                            }
                        }
                    }

                    // With three checkpoints, reaching the second leaves the count at 2, which is
                    // below 3, so dead avatars respawn after RespawnTime. At the last checkpoint
                    // the count is 3 and the respawn list is cleared.
                    if ((respawnAvatars.IsEmpty == false) &&
                        (reachedCheckpoints.Count < Globals.Level.Checkpoints.Count))
                    {
                        respawnTimer = RespawnTime;
                        respawnCheckpoint = checkpoint;

                        Globals.Game.SessionCountdown();
                    }
                    else
                    {
                        respawnAvatars.Clear();
                    }
                }
            }
        }


        public void CheckpointAvatar(Checkpoint checkpoint, Avatar avatar)
        {
            // Avatars waiting to respawn at this checkpoint get no award for touching it.
            if ((checkpoint == respawnCheckpoint) &&
                (respawnAvatars.Contains(avatar.Index)))
            {
                return;
            }

            if (wonCheckpoints.Contains(checkpoint) == false)
            {
                // The first avatar to touch a checkpoint that has not been won takes it, at an
                // index equal to the number of checkpoints already won.
                int checkpointIndex = wonCheckpoints.Count;

                avatar.SetCheckpoint(checkpointIndex, CheckpointAward.Won);

                if ((isSinglePlayer == false) && (levelInfo.LevelType == LevelType.Multiplayer))
                {
                    avatar.NotifyHealth(25);
                }

                wonCheckpoints.Add(checkpoint);

                if ((levelInfo.LevelType == LevelType.Singleplayer) || (levelInfo.LevelType == LevelType.Multiplayer))
                {
                    Globals.AudioService.PlaySound(avatar.Position, "Checkpoint");
                }

                // When every checkpoint has been won the game ends; others still active get
                // Survived on the last index, inactive ones get Dead on every index still at
                // NotYet.
                if (wonCheckpoints.Count >= Globals.Level.Checkpoints.Count)
                {
                    foreach (Avatar localAvatar in avatars)
                    {
                        if ((localAvatar != null) && (localAvatar != avatar))
                        {
                            if (localAvatar.IsActive)
                            {
                                if (localAvatar.GetCheckpoint(checkpointIndex) == CheckpointAward.NotYet)
                                {
                                    localAvatar.SetCheckpoint(checkpointIndex, CheckpointAward.Survived);
                                }
                            }
                            else
                            {
                                for (int i = 0; i <= checkpointIndex; i++)
                                {
                                    if (localAvatar.GetCheckpoint(i) == CheckpointAward.NotYet)
                                    {
                                        localAvatar.SetCheckpoint(i, CheckpointAward.Dead);
                                    }
                                }
                            }
                        }
                    }

                    GameOver();
                }
                else
                {
                    if (isSinglePlayer)
                    {
                        bgIndex++;

                        if (levelInfo.BgColors != null &&
                            bgIndex < levelInfo.BgColors.Length)
                        {
                            Globals.Level.SetBgColors(levelInfo.BgColors[bgIndex]);
                        }
                    }
                }
            }
            else
            {
                // The checkpoint was already won, so a later arrival gets Survived on the most
                // recently won index (count minus one), and only once per index.
                int checkpointIndex = wonCheckpoints.Count - 1;

                if (avatar.GetCheckpoint(checkpointIndex) == CheckpointAward.NotYet)
                {
                    avatar.SetCheckpoint(checkpointIndex, CheckpointAward.Survived);

                    if ((isSinglePlayer == false) && (levelInfo.LevelType == LevelType.Multiplayer))
                    {
                        avatar.NotifyHealth(25);
                    }
                }
            }
        }


        void GameOver()
        {
            // Runs once per session, until Reset clears isGameOver.
            if (isGameOver)
            {
                return;
            }

            isGameOver = true;

            CalculateResults();

            if ((results != null) && results.LevelComplete)
            {
                LevelCompleteMedals();
            }

            Globals.Game.SessionOver();
        }


        void CalculateResults()
        {
            // With no lobby no results are built, and results keeps whatever it held before.
            if (levelInfo.Lobby == null)
            {
                return;
            }

            results = new GameResults();

            // Trial and Credits levels count as complete when the border has reached its end.
            // Below, any player's Completed flag also sets this.
            results.LevelComplete = 
                (levelInfo.LevelType == LevelType.Trial || 
                 levelInfo.LevelType == LevelType.Credits) && screenBorder.AtEnd;

            for (int i = 0; i < levelInfo.Lobby.Players.Length; i++)
            {
                if (levelInfo.Lobby.Players[i].Present)
                {
                    Avatar avatar = levelInfo.Lobby.Players[i].Avatar;

                    if (avatar != null)
                    {
                        var result = new PlayerResult();

                        result.Avatar = avatar;
                        result.Controller = avatar.Controller;
                        result.AvatarColor = avatar.AvatarColor;
                        result.Wins = 0;
                        result.Deaths = avatar.DeathCount;
                        result.Gates = avatar.GateCount;
                        result.Completed = false;

                        // Completed is overwritten on each checkpoint, so it ends true only when
                        // the last checkpoint is Won. For example, Won, Survived, Won gives Wins
                        // 2, Completed true and WinString "2 (!)". With no checkpoints it stays
                        // false.
                        for (int j = 0; j < Globals.Level.Checkpoints.Count; j++)
                        {
                            if (avatar.GetCheckpoint(j) == CheckpointAward.Won)
                            {
                                result.Wins++;
                                result.Completed = true;
                            }
                            else
                            {
                                result.Completed = false;
                            }
                        }

                        result.WinString = string.Format("{0}{1}", result.Wins, result.Completed ? " (!)" : "");
                        result.LossString = string.Format("{0}", result.Deaths);
                        
                        // Single-player results describe gate coverage; other level types keep a
                        // "{0}" format string for the caller to fill.
                        if (levelInfo.LevelType == LevelType.Singleplayer)
                        {
                            if (result.Gates < Globals.Level.Gates.Count)
                            {
                                result.DescFormat = string.Format("{0} of {1} gates", result.Gates, Globals.Level.Gates.Count);
                            }
                            else
                            {
                                result.DescFormat = string.Format("- perfect traversal -");
                            }
                        }
                        else
                        {
                            result.DescFormat = "{0}";
                        }

                        results.Results.Add(result);

                        results.LevelComplete |= result.Completed;
                    }
                }
            }

            // Score is wins, plus 1 if completed, minus deaths; ties go to completion, then to
            // gates. The sort is ascending and the Reverse below puts the best first, so a score
            // of 2 ranks above a score of 1.
            results.Results.Sort((a, b) =>
            {
                int al = a.Wins + (a.Completed ? 1 : 0) - a.Deaths;
                int bl = b.Wins + (b.Completed ? 1 : 0) - b.Deaths;

                if (al == bl)
                {
                    if (a.Completed && !b.Completed)
                    {
                        return 1;
                    }
                    else if (!a.Completed && b.Completed)
                    {
                        return -1;
                    }

                    return a.Gates.CompareTo(b.Gates);
                }

                return al.CompareTo(bl);
            });

            results.Results.Reverse();
        }


        void LevelCompleteMedals()
        {
            if (results == null)
            {
                return;
            }

            // Credits levels give OPO to every player whose avatar is still active.
            if (levelInfo.LevelType == LevelType.Credits)
            {
                foreach (var r in results.Results)
                {
                    if (r.Avatar.IsActive)
                    {
                        AwardMedal(r.Avatar, MedalName.OPO);
                    }
                }
            }

            // Single-player medals need both a single-player level type and a single-player
            // session, and only active avatars earn them.
            if (levelInfo.LevelType == LevelType.Singleplayer && isSinglePlayer)
            {
                foreach (var r in results.Results)
                {
                    if (r.Avatar.IsActive)
                    {
                        switch (levelInfo.Difficulty)
                        {
                            case Difficulty.Easy:
                                AwardMedal(r.Avatar, MedalName.SpCompletedEasy);
                                break;

                            case Difficulty.Normal:
                                AwardMedal(r.Avatar, MedalName.SpCompletedNormal);
                                break;

                            case Difficulty.Hard:
                                AwardMedal(r.Avatar, MedalName.SpCompletedHard);
                                break;
                        }

                        bool allGates = r.Avatar.GateCount >= Globals.Level.Gates.Count;

                        if (allGates)
                        {
                            AwardMedal(r.Avatar, MedalName.SpAllGates);
                        }

                        if (r.Avatar.NoBoost)
                        {
                            AwardMedal(r.Avatar, MedalName.SpNoBoosting);
                        }

                        // The perfect medal needs all gates, no boosting and full health together.
                        if (allGates && r.Avatar.NoBoost && r.Avatar.IsFullHealth)
                        {
                            AwardMedal(r.Avatar, MedalName.SpPerfect);
                        }
                    }
                }
            }
        }


        public void AwardMedal(Avatar avatar, MedalName medal)
        {
            // Without a storage device, no medal is recorded or shown.
            if (!Globals.Storage.IsDevicePresent)
            {
                return;
            }

            // On Easy only the Easy completion medal can be earned, and OPO is blocked as well.
            if (Difficulty == Difficulty.Easy && medal != MedalName.SpCompletedEasy)
            {
                return;
            }

            // OPO skips the mode check; other medals need a multiplayer level for multiplayer
            // medals, or a single-player level otherwise.
            if (medal != MedalName.OPO)
            {
                Medal medalObj = Medal.Get(medal);

                if (medalObj.IsMultiplayer)
                {
                    if (levelInfo.LevelType != LevelType.Multiplayer || !levelInfo.IsMultiplayer)
                    {
                        return;
                    }
                }
                else
                {
                    if (levelInfo.LevelType != LevelType.Singleplayer || levelInfo.IsMultiplayer)
                    {
                        return;
                    }
                }
            }

            // Medals are kept per signed-in gamer tag, so avatars without a signed-in controller
            // get none.
            if (avatar.Controller.IsSignedIn == false)
            {
                return;
            }

            string gamerTag = avatar.Controller.GamerTag;
            AccountData account;

            // An account record is created the first time a gamer tag earns a medal.
            if (!Globals.Storage.StorageData.Accounts.TryGetValue(gamerTag, out account))
            {
                account = new AccountData(gamerTag);
                Globals.Storage.StorageData.Accounts.Add(gamerTag, account);
            }

            // A medal that is already held is neither saved nor shown again.
            if (account.Medals.Contains(medal))
            {
                return;
            }
            account.Medals.Add(medal);

            Globals.Storage.SubmitChangedData();

            // OPO is displayed with no Medal object.
            if (medal == MedalName.OPO)
            {
                Globals.Interface.DisplayMedal(new ScreenMedal(gamerTag, avatar.AvatarColor, null));
            }
            else
            {
                Globals.Interface.DisplayMedal(new ScreenMedal(gamerTag, avatar.AvatarColor, Medal.Get(medal)));
            }
        }
    }
}
