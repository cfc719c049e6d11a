/*
 * Runs all XACT audio on its own thread. Public methods on the calling thread wrap each request in
 * a pooled IAudioUpdate and enqueue it. The thread started in the constructor loads the engine and
 * banks, then runs the queued updates in order. After each update runs, it is pushed onto a stack
 * keyed by its recycle object, and GetUpdate pops from that stack to reuse instances. The recycle
 * dictionary is the only state both threads touch, and it is guarded by its lock. A null entry
 * ends the loop, after which cues and then XACT objects are disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Boost.Engine;
using Boost.Engine.Lifetime;
using Boost.Engine.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Boost
{
    // This public service must (and does) maintain thread safety.  It should only
    // be called from the main game thread.
    internal class AudioService : IDisposable
    {
        /// <summary>
        /// Relative folder holding the XACT files; AudioThread combines it with each settings,
        /// sound bank and wave bank file name.
        /// </summary>
        private static readonly string XactContentPath = @"Content\audio\xact";

        /// <summary>
        /// Created and started in the constructor and joined in Dispose, so disposal waits until
        /// every queued update has run and all audio resources are released.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// The single channel from callers to the audio thread; a null entry is the stop signal, so
        /// real updates must never be null.
        /// </summary>
        private WorkQueue<IAudioUpdate> work;

        /// <summary>
        /// Pool of finished updates, keyed by each update's recycle object; both threads use it, so
        /// every access holds recycledUpdatesLock.
        /// </summary>
        private object recycledUpdatesLock;
        private Dictionary<object, Stack<IAudioUpdate>> recycledUpdates;

        /// <summary>
        /// Each operation's delegate is built once in the constructor, so enqueuing a request
        /// allocates no delegate, and the same instance serves as that operation's pool key in
        /// GetUpdate and GetRecycleObject.
        /// </summary>
        private Action<string> doPlayMenuMusic;
        private Action<string> doPlayMenuSound;
        private Action<string> doPlayLevelMusic;
        private Action<bool, bool> doPauseLevelMusic;
        private Action<Vector2, string> doPlaySound;
        private Action<int, string> doPlayAvatarSound;
        private Action<int, AvatarAudio> doUpdateAvatar;
        private Action<ListenerAudio> doUpdateListener;
        private Action<float, float> doUpdateVolume;
        private Action doAudioFrame;

        public AudioService()
        {
            this.thread = new Thread(this.AudioThread);
            this.work = new WorkQueue<IAudioUpdate>();

            this.recycledUpdatesLock = new object();
            this.recycledUpdates = new Dictionary<object, Stack<IAudioUpdate>>();

            this.doPlayMenuMusic = this.DoPlayMenuMusic;
            this.doPlayMenuSound = this.DoPlayMenuSound;
            this.doPlayLevelMusic = this.DoPlayLevelMusic;
            this.doPauseLevelMusic = this.DoPauseLevelMusic;
            this.doPlaySound = this.DoPlaySound;
            this.doPlayAvatarSound = this.DoPlayAvatarSound;
            this.doUpdateAvatar = this.DoUpdateAvatar;
            this.doUpdateListener = this.DoUpdateListener;
            this.doUpdateVolume = this.DoUpdateVolume;
            this.doAudioFrame = this.DoAudioFrame;

            // Calls made right after construction are only queued; the audio thread processes them
            // once its banks are loaded and the music wave bank is prepared.
            this.thread.Start();
        }

        public void Dispose()
        {
            // Null is the sentinel that breaks the audio loop; updates queued before it still run
            // first, then Join waits for cue and bank disposal to finish.
            this.work.Enqueue(null);
            this.thread.Join();
            this.thread = null;
            this.work = null;
        }

        /// <summary>
        /// Pops a recycled instance from the stack stored under obj, or constructs a new one when
        /// there is no stack or it is empty; the lock covers only the lookup. For example, the
        /// first PlayMenuMusic call builds a new DoUpdate&lt;string&gt;; once the audio thread has
        /// run it and pooled it under doPlayMenuMusic, the next call pops that same object. Every
        /// entry under obj must be a T, since the popped value is cast to T.
        /// </summary>
        public T GetUpdate<T>(object obj)
            where T : class, IAudioUpdate, new()
        {
            T update = null;
            lock (this.recycledUpdatesLock)
            {
                Stack<IAudioUpdate> stack;
                if (this.recycledUpdates.TryGetValue(obj, out stack) &&
                    stack.Count > 0)
                {
                    update = (T)stack.Pop();
                }
            }
            if (update == null)
                update = new T();
            return update;
        }

        /// <summary>
        /// Queues an update the caller built; after it runs it is pooled under whatever its
        /// GetRecycleObject returns.
        /// </summary>
        public void Submit(IAudioUpdate update)
        {
            this.work.Enqueue(update);
        }

        /// <summary>
        /// Each public request follows the same pattern: fetch a pooled update for the operation's
        /// delegate, load the arguments with Setup, and enqueue it, so the calling thread never
        /// touches XACT objects.
        /// </summary>
        public void PlayMenuMusic(string name)
        {
            DoUpdate<string> update = this.GetUpdate<DoUpdate<string>>(this.doPlayMenuMusic);
            update.Setup(this.doPlayMenuMusic, name);
            this.work.Enqueue(update);
        }

        public void PlayMenuSound(string name)
        {
            DoUpdate<string> update = this.GetUpdate<DoUpdate<string>>(this.doPlayMenuSound);
            update.Setup(this.doPlayMenuSound, name);
            this.work.Enqueue(update);
        }

        public void PlayLevelMusic(string name)
        {
            DoUpdate<string> update = this.GetUpdate<DoUpdate<string>>(this.doPlayLevelMusic);
            update.Setup(this.doPlayLevelMusic, name);
            this.work.Enqueue(update);
        }

        public void PauseLevelMusic(bool pause, bool pauseOngoing)
        {
            DoUpdate<bool, bool> update = this.GetUpdate<DoUpdate<bool, bool>>(this.doPauseLevelMusic);
            update.Setup(this.doPauseLevelMusic, pause, pauseOngoing);
            this.work.Enqueue(update);
        }

        public void PlaySound(Vector2 position, string name)
        {
            DoUpdate<Vector2, string> update = this.GetUpdate<DoUpdate<Vector2, string>>(this.doPlaySound);
            update.Setup(this.doPlaySound, position, name);
            this.work.Enqueue(update);
        }

        public void PlayAvatarSound(int index, string name)
        {
            DoUpdate<int, string> update = this.GetUpdate<DoUpdate<int, string>>(this.doPlayAvatarSound);
            update.Setup(this.doPlayAvatarSound, index, name);
            this.work.Enqueue(update);
        }

        public void UpdateAvatar(int index, Vector2 position, Vector2 velocity, float damageSound, float thrustSound)
        {
            DoUpdate<int, AvatarAudio> update = this.GetUpdate<DoUpdate<int, AvatarAudio>>(this.doUpdateAvatar);
            // AvatarAudio is copied into the update as a value, so later changes on the calling
            // side don't alter the queued request.
            update.Setup(this.doUpdateAvatar, index, new AvatarAudio(position, velocity, damageSound, thrustSound));
            this.work.Enqueue(update);
        }

        public void UpdateListener(Vector2 position, Vector2 velocity)
        {
            DoUpdate<ListenerAudio> update = this.GetUpdate<DoUpdate<ListenerAudio>>(this.doUpdateListener);
            update.Setup(this.doUpdateListener, new ListenerAudio(position, velocity));
            this.work.Enqueue(update);
        }

        public void UpdateVolume(float musicVolume, float soundVolume)
        {
            DoUpdate<float, float> update = this.GetUpdate<DoUpdate<float, float>>(this.doUpdateVolume);
            update.Setup(this.doUpdateVolume, musicVolume, soundVolume);
            this.work.Enqueue(update);
        }

        public void AudioFrame()
        {
            // Enqueues the per-frame step that pushes 3D positions to cues, updates the engine and
            // disposes stopped cues; none of that happens until such an update is processed.
            DoUpdate update = this.GetUpdate<DoUpdate>(this.doAudioFrame);
            update.Setup(this.doAudioFrame);
            this.work.Enqueue(update);
        }

        /// <summary>
        /// Pooled update with no argument; its recycle object is the stored delegate, so it shares
        /// a pool with every update set up for the same operation.
        /// </summary>
        private class DoUpdate : IAudioUpdate
        {
            private Action action;
            public void Setup(Action a)
            {
                this.action = a;
            }

            public object GetRecycleObject()
            {
                return this.action;
            }

            /// <summary>
            /// Ignores both parameters and invokes the stored delegate on the audio thread.
            /// </summary>
            public void Update(IServiceProvider services, AudioService audio)
            {
                this.action();
            }
        }

        /// <summary>
        /// Same as the argument-free form, but it also keeps one argument alongside the delegate
        /// until the audio thread calls Update.
        /// </summary>
        private class DoUpdate<T> : IAudioUpdate
        {
            private Action<T> action;
            private T argument;

            public void Setup(Action<T> a, T arg)
            {
                this.action = a;
                this.argument = arg;
            }

            public object GetRecycleObject()
            {
                return this.action;
            }

            public void Update(IServiceProvider services, AudioService audio)
            {
                this.action(this.argument);
            }
        }

        /// <summary>
        /// Two-argument form behind PauseLevelMusic, PlaySound, PlayAvatarSound, UpdateAvatar and
        /// UpdateVolume.
        /// </summary>
        private class DoUpdate<T1, T2> : IAudioUpdate
        {
            private Action<T1, T2> action;
            private T1 argument1;
            private T2 argument2;

            public void Setup(Action<T1, T2> a, T1 arg1, T2 arg2)
            {
                this.action = a;
                this.argument1 = arg1;
                this.argument2 = arg2;
            }

            public object GetRecycleObject()
            {
                return this.action;
            }

            public void Update(IServiceProvider services, AudioService audio)
            {
                this.action(this.argument1, this.argument2);
            }
        }

        /// <summary>
        /// Snapshot of one avatar's motion and loop volumes, carried from UpdateAvatar to
        /// DoUpdateAvatar; a DamageSound or ThrustSound above zero unpauses the matching loop.
        /// </summary>
        private struct AvatarAudio
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float DamageSound;
            public float ThrustSound;

            public AvatarAudio(Vector2 p, Vector2 v, float ds, float ts)
            {
                this.Position = p;
                this.Velocity = v;
                this.DamageSound = ds;
                this.ThrustSound = ts;
            }
        }

        /// <summary>
        /// Listener motion passed by value from UpdateListener to DoUpdateListener.
        /// </summary>
        public struct ListenerAudio
        {
            public Vector2 Position;
            public Vector2 Velocity;

            public ListenerAudio(Vector2 p, Vector2 v)
            {
                this.Position = p;
                this.Velocity = v;
            }
        }

        /// <summary>
        /// A one-shot game sound, plus the fixed world position that DoAudioFrame re-applies to it
        /// each frame until it stops.
        /// </summary>
        private struct PositionalCue
        {
            public Vector2 Position;
            public Cue Cue;

            public PositionalCue(Vector2 p, Cue c)
            {
                this.Position = p;
                this.Cue = c;
            }
        }

        /// <summary>
        /// Per-avatar state owned by the audio thread: the last reported motion, one-shot cues that
        /// share that motion, and two looping cues that DoUpdateAvatar creates lazily. It is a
        /// class so the array entries can be changed in place.
        /// </summary>
        private class AvatarCues
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public List<Cue> Cues;
            public Cue DamageSound;
            public Cue ThrustSound;

            public AvatarCues()
            {
                this.Cues = new List<Cue>();
            }
        }

        /// <summary>
        /// The listener holds the last UpdateListener values; the single emitter is reconfigured
        /// for each cue right before Apply3D.
        /// </summary>
        private AudioListener listener;
        private AudioEmitter emitter;
        /// <summary>
        /// Cues already told to stop (menu music and replaced level music) wait here until
        /// DoAudioFrame sees them stopped and disposes them.
        /// </summary>
        private List<Cue> menuCues;
        private List<PositionalCue> positionalCues;
        private AvatarCues[] avatarCues;

        // XACT resources are not thread safe.  We must be careful to only touch
        // these from the audio thread.
        private AudioEngine xact;
        private SoundBank sGameSounds;
        private SoundBank sMenuSounds;
        private SoundBank sMusic;
        private WaveBank wGameSounds;
        private WaveBank wMenuSounds;
        private WaveBank wMusic;
        /// <summary>
        /// Name of the menu track that should be heard; StopMenuMusic keeps it, so pausing the
        /// level can restart that track.
        /// </summary>
        private string menuMusicName;
        private Cue menuMusic;
        private Cue levelMusic;
        /// <summary>
        /// The Music and Sound categories from the XACT settings, scaled by DoUpdateVolume.
        /// </summary>
        private AudioCategory musicCategory;
        private AudioCategory soundCategory;

        /// <summary>
        /// Audio thread body. All lists, the engine, the banks and the categories are created here,
        /// so only this thread ever holds them.
        /// </summary>
        private void AudioThread()
        {
            this.menuCues = new List<Cue>();
            this.positionalCues = new List<PositionalCue>();

            // One slot per avatar, indexed by the index argument of avatar requests; indices
            // outside 0 to Globals.AvatarCount - 1 throw when used.
            this.avatarCues = new AvatarCues[Globals.AvatarCount];
            for (int i = 0; i < this.avatarCues.Length; ++i)
                this.avatarCues[i] = new AvatarCues();

            IAudioUpdate update;
            Stack<IAudioUpdate> recycleStack;

            // The using blocks dispose the wave banks, then the sound banks, then the engine, in
            // reverse order; the cleanup at the end of the block has already disposed every cue by
            // then.
            using (this.xact = new AudioEngine(Path.Combine(XactContentPath, "audio.xgs")))
            using (this.sGameSounds = new SoundBank(this.xact, Path.Combine(XactContentPath, "gamesounds.xsb")))
            using (this.sMenuSounds = new SoundBank(this.xact, Path.Combine(XactContentPath, "menusounds.xsb")))
            using (this.sMusic = new SoundBank(this.xact, Path.Combine(XactContentPath, "music.xsb")))
            using (this.wGameSounds = new WaveBank(this.xact, Path.Combine(XactContentPath, "gamesounds.xwb")))
            using (this.wMenuSounds = new WaveBank(this.xact, Path.Combine(XactContentPath, "menusounds.xwb")))
            using (this.wMusic = new WaveBank(this.xact, Path.Combine(XactContentPath, "music.xwb"), 0, 32))
            {
                // The music wave bank is opened with the streaming constructor (offset 0, packet
                // size 32) and must finish preparing before a music cue can play, so the engine is
                // pumped until it reports ready.
                while (!this.wMusic.IsPrepared)
                    this.xact.Update();

                this.musicCategory = this.xact.GetCategory("Music");
                this.soundCategory = this.xact.GetCategory("Sound");

                this.listener = new AudioListener();
                this.emitter = new AudioEmitter();

                // Updates run strictly in the order they were queued.
                while (true)
                {
                    update = this.work.WaitDequeue();
                    if (update == null)
                        break;

                    // It's critical the passed in IServiceProvider is null, as there is
                    // absolutely no reason for it to ever not be, and therefore there are
                    // cases where it is assumed to be that, even if those are bugs.
                    update.Update(null, this);

                    // An update is pooled only after Update has returned, so GetUpdate cannot hand
                    // out one the audio thread is still running. A stack is created the first time
                    // a recycle key appears.
                    lock (this.recycledUpdatesLock)
                    {
                        if (!this.recycledUpdates.TryGetValue(update.GetRecycleObject(), out recycleStack))
                        {
                            recycleStack = new Stack<IAudioUpdate>();
                            this.recycledUpdates.Add(update.GetRecycleObject(), recycleStack);
                        }
                        recycleStack.Push(update);
                    }
                }

                // Teardown after the null sentinel: every remaining cue is disposed while the
                // engine and banks are still alive.
                SafeDispose.Dispose(ref this.menuMusic);
                SafeDispose.Dispose(ref this.levelMusic);

                foreach (AvatarCues avatarSounds in this.avatarCues)
                {
                    foreach (Cue cue in avatarSounds.Cues)
                        cue.Dispose();
                    if (avatarSounds.DamageSound != null)
                        avatarSounds.DamageSound.Dispose();
                    if (avatarSounds.ThrustSound != null)
                        avatarSounds.ThrustSound.Dispose();
                }
                this.avatarCues = null;

                foreach (PositionalCue positionalCue in this.positionalCues)
                    positionalCue.Cue.Dispose();
                this.positionalCues.Clear();

                foreach (Cue cue in this.menuCues)
                    cue.Dispose();
                this.menuCues.Clear();
            }
        }

        /// <summary>
        /// PlayCue keeps no Cue here, so the sound cannot be paused, stopped or positioned later.
        /// </summary>
        private void DoPlayMenuSound(string name)
        {
            this.sMenuSounds.PlayCue(name);
        }

        /// <summary>
        /// Asking for the current name does nothing, so repeated calls don't restart the track.
        /// Otherwise the old track fades out and the new name is recorded; a null name leaves
        /// silence.
        /// </summary>
        private void DoPlayMenuMusic(string name)
        {
            if (this.menuMusicName == name)
                return;

            this.StopMenuMusic();
            this.menuMusicName = name;

            // If nothing should be played, we're done.
            if (name == null)
                return;

            // If level music has been started already, don't bother starting
            // new menu music.  We can't use our own level music
            // vs. menuMusic pause state as our anticipated pause option may
            // not have been applied yet.
            if (this.levelMusic == null || !this.levelMusic.IsPlaying)
            {
                this.menuMusic = this.sMusic.GetCue(this.menuMusicName);
                this.menuMusic.Play();
            }
        }

        /// <summary>
        /// Replaces the level track: the old cue is stopped as authored and handed to menuCues for
        /// later disposal. The new cue is started and paused at once, so it stays silent until
        /// DoPauseLevelMusic(false, ...) resumes it; a null name only stops the old track.
        /// </summary>
        private void DoPlayLevelMusic(string name)
        {
            if (this.levelMusic != null)
            {
                this.levelMusic.Stop(AudioStopOptions.AsAuthored);
                this.menuCues.Add(this.levelMusic);
                this.levelMusic = null;
            }

            if (name != null)
                this.levelMusic = this.sMusic.GetCue(name);

            if (this.levelMusic != null)
            {
                this.levelMusic.Play();
                this.levelMusic.Pause();
            }
        }

        /// <summary>
        /// Does nothing without a level track, and each branch runs only on a real state change, so
        /// repeated requests are ignored. Pause true on playing music pauses it and both avatar
        /// loops; with pauseOngoing it also pauses playing one-shots; then any named menu track
        /// restarts with a fresh cue. Pause false stops menu music, resumes every paused one-shot
        /// whatever pauseOngoing was, and resumes the level music.
        /// </summary>
        private void DoPauseLevelMusic(bool pause, bool pauseOngoing)
        {
            if (this.levelMusic == null)
                return;

            if (pause && !this.levelMusic.IsPaused)
            {
                this.levelMusic.Pause();

                if (pauseOngoing)
                {
                    for (int i = 0; i < this.positionalCues.Count; ++i)
                        if (this.positionalCues[i].Cue.IsPlaying)
                            this.positionalCues[i].Cue.Pause();
                }

                foreach (AvatarCues avatarSounds in this.avatarCues)
                {
                    if (avatarSounds.DamageSound != null)
                        avatarSounds.DamageSound.Pause();
                    if (avatarSounds.ThrustSound != null)
                        avatarSounds.ThrustSound.Pause();

                    if (pauseOngoing)
                        for (int i = 0; i < avatarSounds.Cues.Count; ++i)
                            if (avatarSounds.Cues[i].IsPlaying)
                                avatarSounds.Cues[i].Pause();
                }

                if (this.menuMusicName != null)
                {
                    this.StopMenuMusic();
                    this.menuMusic = this.sMusic.GetCue(this.menuMusicName);
                    this.menuMusic.Play();
                }
            }
            else if (!pause && this.levelMusic.IsPaused)
            {
                this.StopMenuMusic();

                for (int i = 0; i < this.positionalCues.Count; ++i)
                    if (this.positionalCues[i].Cue.IsPaused)
                        this.positionalCues[i].Cue.Resume();

                // Avatar loops stay paused here; DoUpdateAvatar resumes them once a positive
                // volume arrives.
                foreach (AvatarCues avatarSounds in this.avatarCues)
                    for (int i = 0; i < avatarSounds.Cues.Count; ++i)
                        if (avatarSounds.Cues[i].IsPaused)
                            avatarSounds.Cues[i].Resume();

                this.levelMusic.Resume();
            }
        }

        private void StopMenuMusic()
        {
            if (this.menuMusic != null)
            {
                // Don't dispose of the cue here, but let it stop asynchrously.
                // AudioEngine.Update will clean it up eventually.  This gives the cue a chance
                // to do its fade out thingamabob.
                this.menuMusic.Stop(AudioStopOptions.AsAuthored);
                this.menuCues.Add(this.menuMusic);
                this.menuMusic = null;
            }
        }

        /// <summary>
        /// The cue takes its 3D setting from the listener and emitter as they stand, before Play;
        /// the next DoAudioFrame replaces it using the stored position.
        /// </summary>
        private void DoPlaySound(Vector2 position, string name)
        {
            Cue cue = this.sGameSounds.GetCue(name);
            cue.Apply3D(this.listener, this.emitter);
            cue.Play();
            this.positionalCues.Add(new PositionalCue(position, cue));
        }

        private void DoPlayAvatarSound(int index, string name)
        {
            Cue cue = this.sGameSounds.GetCue(name);
            cue.Apply3D(this.listener, this.emitter);
            cue.Play();
            // Kept in the avatar's list so it follows that avatar's motion each frame and is
            // disposed once stopped.
            this.avatarCues[index].Cues.Add(cue);
        }

        /// <summary>
        /// Stores the avatar's motion for the next DoAudioFrame and drives its two looping cues
        /// from the requested volumes. Each loop is created on first use, then played and paused at
        /// once. After that, volume gates it: a DamageSound of 0.4 sets the cue's Volume variable
        /// to 0.4 and resumes it if paused, while 0 or less pauses it again.
        /// </summary>
        private void DoUpdateAvatar(int index, AvatarAudio avatar)
        {
            AvatarCues avatarCues = this.avatarCues[index];

            avatarCues.Position = avatar.Position;
            avatarCues.Velocity = avatar.Velocity;

            if (avatarCues.DamageSound == null)
            {
                avatarCues.DamageSound = this.sGameSounds.GetCue("Player_Damage");
                avatarCues.DamageSound.Apply3D(this.listener, this.emitter);
                avatarCues.DamageSound.Play();
                avatarCues.DamageSound.Pause();
            }
            avatarCues.DamageSound.SetVariable("Volume", avatar.DamageSound);
            if (avatar.DamageSound > 0 && avatarCues.DamageSound.IsPaused)
                avatarCues.DamageSound.Resume();
            else if (avatar.DamageSound <= 0 && !avatarCues.DamageSound.IsPaused)
                avatarCues.DamageSound.Pause();

            // Same creation and volume gating as the damage loop.
            if (avatarCues.ThrustSound == null)
            {
                avatarCues.ThrustSound = this.sGameSounds.GetCue("Thruster");
                avatarCues.ThrustSound.Apply3D(this.listener, this.emitter);
                avatarCues.ThrustSound.Play();
                avatarCues.ThrustSound.Pause();
            }
            avatarCues.ThrustSound.SetVariable("Volume", avatar.ThrustSound);
            if (avatar.ThrustSound > 0 && avatarCues.ThrustSound.IsPaused)
                avatarCues.ThrustSound.Resume();
            else if (avatar.ThrustSound <= 0 && !avatarCues.ThrustSound.IsPaused)
                avatarCues.ThrustSound.Pause();
        }

        /// <summary>
        /// Maps the 2D game plane to z = 0, with up along -Z. The listener faces its direction of
        /// travel. When the squared speed is 0.001 or less (speed below about 0.032), it faces +Y
        /// instead, which avoids normalizing a near-zero vector.
        /// </summary>
        private void DoUpdateListener(ListenerAudio l)
        {
            this.listener.Position = new Vector3(l.Position, 0);
            this.listener.Velocity = new Vector3(l.Velocity, 0);
            this.listener.Forward = l.Velocity.LengthSquared() > 0.001f ? new Vector3(Vector2.Normalize(l.Velocity), 0) : Vector3.UnitY;
            this.listener.Up = -Vector3.UnitZ;
        }

        /// <summary>
        /// A category volume applies to every cue in that category, including cues already playing.
        /// </summary>
        private void DoUpdateVolume(float musicVolume, float soundVolume)
        {
            this.musicCategory.SetVolume(musicVolume);
            this.soundCategory.SetVolume(soundVolume);
        }

        /// <summary>
        /// One pass per frame: apply the current 3D settings, pump the engine, then dispose cues
        /// that have stopped.
        /// </summary>
        private void DoAudioFrame()
        {
            // Positional one-shots don't move. Their zero velocity gives no emitter Doppler, and
            // the emitter faces the listener, falling back to +Y when the two nearly coincide.
            for (int i = 0; i < this.positionalCues.Count; ++i)
            {
                this.emitter.Position = new Vector3(this.positionalCues[i].Position, 0);
                this.emitter.Velocity = Vector3.Zero;
                Vector3 toListener = this.listener.Position - this.emitter.Position;
                this.emitter.Forward = toListener.LengthSquared() > 0.001f ? Vector3.Normalize(toListener) : Vector3.UnitY;
                this.emitter.Up = -Vector3.UnitZ;
                this.emitter.DopplerScale = 1;
                this.positionalCues[i].Cue.Apply3D(this.listener, this.emitter);
            }

            // Every cue of an avatar shares that avatar's last reported position and velocity, so
            // Doppler follows its motion.
            foreach (AvatarCues avatarCues in this.avatarCues)
            {
                this.emitter.Position = new Vector3(avatarCues.Position, 0);
                this.emitter.Velocity = new Vector3(avatarCues.Velocity, 0);
                this.emitter.Forward = avatarCues.Velocity.LengthSquared() > 0.001f ? new Vector3(Vector2.Normalize(avatarCues.Velocity), 0) : Vector3.UnitY;
                this.emitter.Up = -Vector3.UnitZ;
                this.emitter.DopplerScale = 1;
                if (avatarCues.DamageSound != null)
                    avatarCues.DamageSound.Apply3D(this.listener, this.emitter);
                if (avatarCues.ThrustSound != null)
                    avatarCues.ThrustSound.Apply3D(this.listener, this.emitter);
                foreach (Cue cue in avatarCues.Cues)
                    cue.Apply3D(this.listener, this.emitter);
            }

            // The engine update comes after Apply3D so this frame's positions take effect, and
            // before the sweeps below read IsStopped.
            this.xact.Update();

            // Each sweep decrements i after RemoveAt so the entry shifted into slot i is still
            // checked. The avatar loops never enter these lists and live until shutdown.
            for (int i = 0; i < this.menuCues.Count; ++i)
            {
                if (this.menuCues[i].IsStopped)
                {
                    this.menuCues[i].Dispose();
                    this.menuCues.RemoveAt(i);
                    --i;
                }
            }

            for (int i = 0; i < this.positionalCues.Count; ++i)
            {
                if (this.positionalCues[i].Cue.IsStopped)
                {
                    this.positionalCues[i].Cue.Dispose();
                    this.positionalCues.RemoveAt(i);
                    --i;
                }
            }

            foreach (AvatarCues avatarCues in this.avatarCues)
            {
                for (int i = 0; i < avatarCues.Cues.Count; ++i)
                {
                    if (avatarCues.Cues[i].IsStopped)
                    {
                        avatarCues.Cues[i].Dispose();
                        avatarCues.Cues.RemoveAt(i);
                        --i;
                    }
                }
            }
        }
    }
}
