/*
 * Loads and holds the shared gameplay assets: one shader with cached technique and parameter
 * handles, a vertex layout, HUD and level textures, and Mercury particle effects with their
 * renderer. The constructor calls the inherited Load, and the DoLoadContent and DoUnloadContent
 * overrides fill and clear the public fields, so other code reads the fields directly and they
 * only hold assets while the batch is loaded. Most assets come through LoadXnaContent, but the
 * vertex declaration, the particle renderer and a separate particle ContentManager are created
 * here, and these three are the only fields disposed on unload. Particle setup follows a fixed
 * order: load the effects, give the renderer a device, load their content, then initialise them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine.Loading;
using Boost.Engine.Lifetime;
using ProjectMercury;
using ProjectMercury.Renderers;

namespace Boost
{
    // Persistent gameplay art
    internal class BatchC : ContentBatch
    {
        // The level and game play shader

        public Effect           GameplayEffect;
        /// <summary>
        /// Technique handles are looked up by name once at load, so per-frame code can switch
        /// techniques without string lookups; the names must match techniques declared in
        /// gameplayEffect.fx.
        /// </summary>
        public EffectTechnique  TechSilhouette;
        public EffectTechnique  TechTint;
        public EffectTechnique  TechColour;
        /// <summary>
        /// Parameter handles into GameplayEffect, cached the same way; a value set through one of
        /// these is set on the shared effect, so every user of GameplayEffect sees the last value
        /// written.
        /// </summary>
        public EffectParameter  World;
        public EffectParameter  View;
        public EffectParameter  Projection;
        public EffectParameter  Texture;

        /// <summary>
        /// Vertex layout for the Vertex struct below, built in DoLoadContent; its 24-byte stride
        /// and element offsets have to stay in step with that struct's fields.
        /// </summary>
        public VertexDeclaration Vdecl;

        // The reticule

        public Texture2D        AvatarStroke;
        public Texture2D        AvatarFill;
        public Texture2D        AvatarShadow;
        public Texture2D        AvatarBoost;

        // The word bubble

        public Texture2D        AvatarBubbleStroke;
        public Texture2D        AvatarBubbleFill;
        public Texture2D        AvatarBubbleShadow;
        public Texture2D        AvatarBubbleBoost;

        // The avatar equipment

        public Texture2D        AvatarInvertStroke;
        public Texture2D        AvatarInvertFill;
        public Texture2D        AvatarInvertShadow;
        public Texture2D        AvatarInvertBoost;
        public Texture2D        MagnetStroke;
        public Texture2D        MagnetFill;
        public Texture2D        MagnetShadow;
        public Texture2D        WeightStroke;
        public Texture2D        WeightFill;
        public Texture2D        WeightShadow;
        public Texture2D        BubbleFill;
        public Texture2D        BubbleShadow;

        // The health bar

        public Texture2D        HealthBar;
        public Texture2D        HealthBarFill;

        // The arrow thing

        public Texture2D        TargetArrowIndicator;
        public Texture2D        TargetArrow;        
        public Texture2D        TargetArrowShadow;

        // Level items

        public Texture2D        HealthPickup;
        public Texture2D        Trampoline;
        /// <summary>
        /// Seven frames, indexed in load order: 0 base, 1 contact, and 2 to 6 the five explode
        /// images.
        /// </summary>
        public Texture2D[]      GasCloud;
        public Texture2D Gate;
        public Texture2D GateShadow;

        // Hud power icon art

        public Texture2D[]      WeaponIcon;
        public Texture2D        SpGateIcon; // the solo gateicon
    
        // Mercury particle content

        public ContentManager ParticleContent;
        public ParticleEffect ParticleBlueBoost;
        public ParticleEffect ParticleBlueDeath;
        public ParticleEffect ParticleGreenBoost;
        public ParticleEffect ParticleGreenDeath;
        public ParticleEffect ParticleRedBoost;
        public ParticleEffect ParticleRedDeath;
        public ParticleEffect ParticleYellowBoost;
        public ParticleEffect ParticleYellowDeath;
        public ParticleEffect ParticleGasSphereSmoke;
        public ParticleEffect ParticleHealthPowerup;

        /// <summary>
        /// Draws the particle effects above; it is created as a SpriteBatchRenderer in
        /// DoLoadContent and disposed in DoUnloadContent.
        /// </summary>
        public Renderer ParticleRenderer;

        /// <summary>
        /// Construction itself triggers the inherited Load, so a new instance begins loading as
        /// soon as it exists.
        /// </summary>
        public BatchC() { Load(); }

        protected override void DoLoadContent()
        {
            // The effect is loaded first because the next seven lines read techniques and
            // parameters out of it by name.
            GameplayEffect = LoadXnaContent<Effect>("/gameplay/gameplayEffect.fx");
            TechSilhouette = GameplayEffect.Techniques["Silhouette"];
            TechTint = GameplayEffect.Techniques["Tint"];
            TechColour = GameplayEffect.Techniques["Colour"];
            World = GameplayEffect.Parameters["World"];
            View = GameplayEffect.Parameters["View"];
            Projection = GameplayEffect.Parameters["Projection"];
            Texture = GameplayEffect.Parameters["Texture"];
            // Stride 24 is the sum of the elements: Position is a Vector3 at offset 0 (12 bytes),
            // TexCoord a Vector2 at offset 12 (8 bytes), and Color a packed Color at offset 20 (4
            // bytes), so 12 + 8 + 4 = 24. Reordering or retyping Vertex fields means changing
            // these offsets and the stride together.
            Vdecl = new VertexDeclaration(24,
                new VertexElement(0, VertexElementFormat.Vector3,VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(20, VertexElementFormat.Color, VertexElementUsage.Color, 0));

            AvatarStroke = LoadXnaContent<Texture2D>("/gameplay/avatarstroke.dds");
            AvatarFill = LoadXnaContent<Texture2D>("/gameplay/avatarfill.dds");
            AvatarShadow = LoadXnaContent<Texture2D>("/gameplay/avatarshadow.dds");
            AvatarBoost = LoadXnaContent<Texture2D>("/gameplay/avatarboost.dds");

            AvatarBubbleStroke = LoadXnaContent<Texture2D>("/gameplay/HUD_BubbleAvatar_Stroke.png");
            AvatarBubbleFill = LoadXnaContent<Texture2D>("/gameplay/HUD_BubbleAvatar_Fill.png");
            AvatarBubbleShadow = LoadXnaContent<Texture2D>("/gameplay/HUD_BubbleAvatar_Shadow.png");
            AvatarBubbleBoost = LoadXnaContent<Texture2D>("/gameplay/HUD_BubbleAvatar_Boost.png");

            AvatarInvertStroke = LoadXnaContent<Texture2D>("/gameplay/HUD_Invert_Stroke.png");
            AvatarInvertFill = LoadXnaContent<Texture2D>("/gameplay/HUD_Invert_Fill.png");
            AvatarInvertShadow = LoadXnaContent<Texture2D>("/gameplay/HUD_Invert_Shadow.png");
            AvatarInvertBoost = LoadXnaContent<Texture2D>("/gameplay/HUD_Invert_Boost.png");

            MagnetStroke = LoadXnaContent<Texture2D>("/gameplay/HUD_Magnet_Stroke.png");
            MagnetFill = LoadXnaContent<Texture2D>("/gameplay/HUD_Magnet_Fill.png");
            MagnetShadow = LoadXnaContent<Texture2D>("/gameplay/HUD_Magnet_Shadow.png");

            WeightStroke = LoadXnaContent<Texture2D>("/gameplay/HUD_Weight_Stroke.png");
            WeightFill = LoadXnaContent<Texture2D>("/gameplay/HUD_Weight_Fill.png");
            WeightShadow = LoadXnaContent<Texture2D>("/gameplay/HUD_Weight_Shadow.png");

            BubbleFill = LoadXnaContent<Texture2D>("/gameplay/HUD_BubbleOuter_Fill.png");
            BubbleShadow = LoadXnaContent<Texture2D>("/gameplay/HUD_BubbleOuter_Shadow.png");

            HealthBar = LoadXnaContent<Texture2D>("/gameplay/healthbar.png");
            HealthBarFill = LoadXnaContent<Texture2D>("/gameplay/healthbarfill.dds");

            TargetArrowIndicator = LoadXnaContent<Texture2D>("/gameplay/targetarrowindicator.png");
            TargetArrow = LoadXnaContent<Texture2D>("/gameplay/targetarrow.png");
            TargetArrowShadow = LoadXnaContent<Texture2D>("/gameplay/targetarrowshadow.png");

            HealthPickup = LoadXnaContent<Texture2D>("/gameplay/HUD_Icon_Health.png");
            Trampoline = LoadXnaContent<Texture2D>("/gameplay/trampoline.png");
            // The array is sized to exactly the seven frames loaded below, so adding a frame means
            // growing the size as well.
            GasCloud = new Texture2D[7];
            GasCloud[0] = LoadXnaContent<Texture2D>("/gameplay/gas_base.png");
            GasCloud[1] = LoadXnaContent<Texture2D>("/gameplay/gas_contact.png");
            GasCloud[2] = LoadXnaContent<Texture2D>("/gameplay/gas_explode01.png");
            GasCloud[3] = LoadXnaContent<Texture2D>("/gameplay/gas_explode02.png");
            GasCloud[4] = LoadXnaContent<Texture2D>("/gameplay/gas_explode03.png");
            GasCloud[5] = LoadXnaContent<Texture2D>("/gameplay/gas_explode04.png");
            GasCloud[6] = LoadXnaContent<Texture2D>("/gameplay/gas_explode05.png");
            
            // Gate logic
            Gate = LoadXnaContent<Texture2D>("/gameplay/gate.png");
            GateShadow = LoadXnaContent<Texture2D>("/gameplay/gate_shadow.png");

            // Sized to exactly six slots; the solo gate icon is kept apart in SpGateIcon rather
            // than added as a seventh entry.
            WeaponIcon = new Texture2D[6];
            WeaponIcon[0] = LoadXnaContent<Texture2D>("/gameplay/HUD_GateIcon_Bubble.png");
            WeaponIcon[1] = LoadXnaContent<Texture2D>("/gameplay/HUD_GateIcon_Weight.png");
            WeaponIcon[2] = LoadXnaContent<Texture2D>("/gameplay/HUD_GateIcon_Magnet.png");
            WeaponIcon[3] = LoadXnaContent<Texture2D>("/gameplay/HUD_GateIcon_Teleport.png");
            WeaponIcon[4] = LoadXnaContent<Texture2D>("/gameplay/HUD_GateIcon_Enlarge.png");
            WeaponIcon[5] = LoadXnaContent<Texture2D>("/gameplay/HUD_GateIcon_Invert.png");
            SpGateIcon = LoadXnaContent<Texture2D>("/gameplay/HUD_GateIcon_Single.png");

            // Effects are loaded as definitions first; the LoadContent and Initialise passes
            // further down complete their setup.
            ParticleBlueBoost = LoadXnaContent<ParticleEffect>("/particles/Blue_Boost_VFX.xml");
            ParticleBlueDeath = LoadXnaContent<ParticleEffect>("/particles/Blue_Death_VFX.xml");
            ParticleGreenBoost = LoadXnaContent<ParticleEffect>("/particles/Green_Boost_VFX.xml");
            ParticleGreenDeath = LoadXnaContent<ParticleEffect>("/particles/Green_Death_VFX.xml");
            ParticleRedBoost = LoadXnaContent<ParticleEffect>("/particles/Red_Boost_VFX.xml");
            ParticleRedDeath = LoadXnaContent<ParticleEffect>("/particles/Red_Death_VFX.xml");
            ParticleYellowBoost = LoadXnaContent<ParticleEffect>("/particles/Yellow_Boost_VFX.xml");
            ParticleYellowDeath = LoadXnaContent<ParticleEffect>("/particles/Yellow_Death_VFX.xml");
            ParticleGasSphereSmoke = LoadXnaContent<ParticleEffect>("/particles/Gas_Sphere_Smoke_VFX.xml");
            ParticleHealthPowerup = LoadXnaContent<ParticleEffect>("/particles/Health_Powerup_VFX.xml");

            // The renderer is given the batch's graphics device service before its LoadContent
            // call, since it has no other source of the device here.
            ParticleRenderer = new SpriteBatchRenderer();
            ParticleRenderer.GraphicsDeviceService = GraphicsDeviceService;
            // A dedicated manager whose root is Content\particles; each effect and the renderer
            // load through it below, so the names they reference resolve relative to that folder.
            ParticleContent = CreateContentManager();
            ParticleContent.RootDirectory = "Content\\particles";
            // All ten effects load their content before any is initialised, and the renderer loads
            // after the effects.
            ParticleBlueBoost.LoadContent(ParticleContent);
            ParticleBlueDeath.LoadContent(ParticleContent);
            ParticleGreenBoost.LoadContent(ParticleContent);
            ParticleGreenDeath.LoadContent(ParticleContent);
            ParticleRedBoost.LoadContent(ParticleContent);
            ParticleRedDeath.LoadContent(ParticleContent);
            ParticleYellowBoost.LoadContent(ParticleContent);
            ParticleYellowDeath.LoadContent(ParticleContent);
            ParticleGasSphereSmoke.LoadContent(ParticleContent);
            ParticleHealthPowerup.LoadContent(ParticleContent);
            ParticleRenderer.LoadContent(ParticleContent);
            // Initialise comes only after every LoadContent, so each effect is set up with its
            // content already present.
            ParticleBlueBoost.Initialise();
            ParticleBlueDeath.Initialise();
            ParticleGreenBoost.Initialise();
            ParticleGreenDeath.Initialise();
            ParticleRedBoost.Initialise();
            ParticleRedDeath.Initialise();
            ParticleYellowBoost.Initialise();
            ParticleYellowDeath.Initialise();
            ParticleGasSphereSmoke.Initialise();
            ParticleHealthPowerup.Initialise();
        }

        /// <summary>
        /// Most fields are only dropped by reference and the assets from LoadXnaContent are not
        /// disposed here. Only the vertex declaration, particle renderer and particle content
        /// manager, which this batch created directly, go through SafeDispose.
        /// </summary>
        protected override void DoUnloadContent()
        {
            GameplayEffect = null;
            TechSilhouette = null;
            TechTint = null;
            TechColour = null;
            World = null;
            View = null;
            Projection = null;
            Texture = null;
            // Vdecl was built with new in DoLoadContent, so this batch owns it and disposes it
            // rather than just clearing it.
            SafeDispose.Dispose(ref Vdecl);

            AvatarStroke = null;
            AvatarFill = null;
            AvatarShadow = null;
            AvatarBoost = null;

            AvatarBubbleStroke = null;
            AvatarBubbleFill = null;
            AvatarBubbleShadow = null;
            AvatarBubbleBoost = null;

            AvatarInvertStroke = null;
            AvatarInvertFill = null;
            AvatarInvertShadow = null;
            AvatarInvertBoost = null;
            MagnetStroke = null;
            MagnetFill = null;
            MagnetShadow = null;
            WeightStroke = null;
            WeightFill = null;
            WeightShadow = null;
            BubbleFill = null;
            BubbleShadow = null;

            HealthBar = null;
            HealthBarFill = null;

            TargetArrowIndicator = null;
            TargetArrow = null;
            TargetArrowShadow = null;

            HealthPickup = null;
            Trampoline = null;
            // Clearing the array reference drops all seven frames at once; the textures themselves
            // are not disposed here.
            GasCloud = null;
            Gate = null;
            GateShadow = null;

            WeaponIcon = null;
            SpGateIcon = null;

            ParticleBlueBoost = null;
            ParticleBlueDeath = null;
            ParticleGreenBoost = null;
            ParticleGreenDeath = null;
            ParticleRedBoost = null;
            ParticleRedDeath = null;
            ParticleYellowBoost = null;
            ParticleYellowDeath = null;
            ParticleGasSphereSmoke = null;
            ParticleHealthPowerup = null;
            // The renderer is disposed before the content manager it loaded through. Disposing a
            // ContentManager unloads everything it loaded, including the particle effects'
            // content.
            SafeDispose.Dispose(ref ParticleRenderer);
            SafeDispose.Dispose(ref ParticleContent);
        }

        /// <summary>
        /// A CPU-side vertex matching Vdecl: the fields in declaration order give the 0, 12 and 20
        /// byte offsets that Vdecl expects, since C# structs keep sequential layout by default.
        /// </summary>
        public struct Vertex
        {
            public Vector3 Position;
            public Vector2 TexCoord;
            public Color Color;
            public Vertex(Vector3 position,Vector2 tcoord,Color color)
            {
                Position = position; TexCoord = tcoord; Color = color;
            }
        };
    }
}
