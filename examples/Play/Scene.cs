// The scene, built in code as Unity would load it from the scene file: the main camera, the game
// services, the UI, the opening cinematic and the prefab assets the world dictionary lists. Art is
// a blank placeholder: a few vertices per mesh and named clips with lengths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Entry = WorldDictionary.DictionaryEntry;
using EntryType = WorldDictionary.EntryType;
using Stat = PlayerStatistics.StatisticEntry;

namespace Play
{
    /// <summary>
    /// Two statics are shared by the helpers below: the list of components made through Add, and
    /// the UI camera that UI() converts screen points with. Build clears the list at its start.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Only components created through Add land here, in creation order. Build passes each one
        /// to Defaults at the end. Components added directly with AddComponent, such as TextMesh,
        /// MeshRenderer or BoxCollider, get no Defaults pass.
        /// </summary>
        static readonly List<Component> added = new List<Component>();
        /// <summary>
        /// Assigned in BuildUI before any UI() call. Every UI() call relies on it being set first.
        /// </summary>
        static Camera uiCamera;

        public static void Build()
        {
            // Clearing drops the components of any earlier build, such as one before a level
            // reload, so Defaults visits only the new scene's components.
            added.Clear();

            // Main camera looking straight down at the ground plane (y = 0) from the world depth.
            const float depth = 7;
            // The camera sits at height depth (7) above the origin. The 90° turn about x points it
            // down at the ground plane.
            GameObject cam = Obj("Main Camera", null, new Vector3(0, depth, 0));
            cam.transform.rotation = Quaternion.Euler(90, 0, 0);
            Add<Camera>(cam);
            Light sun = Add<Light>(Obj("Sun", null, new Vector3(0, 20, 0)));
            // Model returns the MeshFilter on its "Model" child, so ShadowMesh goes on that
            // 4-vertex child, not on the "Cloud Shadow" object itself.
            ShadowMesh shadow = Add<ShadowMesh>(Model(Obj("Cloud Shadow", null, new Vector3(0, 0.1f, 0)).transform, 4).gameObject);
            shadow.scaling = new Vector2(1, 1);
            shadow.disableForLowQuality = true;

            // UI: layout, hubs, indicators and the brain hub; then the opening cinematic.
            CaS_UILayout ui = BuildUI();
            // With no parent, no target and no clip, this cinematic is a root object with three
            // phases keyed Intro1 to Intro3. BuildDialogue defines those three lines, and no phase
            // has an animation.
            Cinematic opening = Cine(null, "Opening Cinematic", null, null, "Intro1", "Intro2", "Intro3");

            // The game object sits at the camera's eye, from which GameMap measures the board. Its
            // components wake in this order (GameController last); TimeSystem saves before StorageMap
            // commits on quit.
            GameObject game = Obj("Game", null, new Vector3(0, depth, 0));
            // The quality level is set as soon as the component is added, before any later
            // component on this object exists.
            Add<PlatformOptimizer>(game).qualityLevel = PlatformOptimizer.QualityLevel.High;
            TimeSystem time = Add<TimeSystem>(game);
            Add<StorageMap>(game);
            WorldMap world = Add<WorldMap>(game);
            WorldDictionary dictionary = Add<WorldDictionary>(game);
            DialogueManager dialogue = Add<DialogueManager>(game);
            PlayerStatistics stats = Add<PlayerStatistics>(game);
            CaS_AudioManager audio = Add<CaS_AudioManager>(game);
            WeatherController weather = Add<WeatherController>(game);
            LeadingSystem leading = Add<LeadingSystem>(game);
            GameMap map = Add<GameMap>(game);
            // GameController is added last, which gives it the last place in the wake order the
            // comment above relies on.
            GameController controller = Add<GameController>(game);

            // World: a small wrapping world so the end point (12, 12) is near.
            world.worldWidth = world.worldHeight = 24;
            world.startZoneRadius = 3;
            world.endZoneRadius = 3;
            world.sceneryChance = 0.04f;
            world.treeChance = 0.12f;
            world.friendChance = 0.015f;
            world.stalkerChance = 0.01f;
            world.buriedChance = 0.06f;
            world.critterChance = 0.03f;
            // Each of the seven mappings gets only its pickupType here. Any other fields left null
            // are filled by the Defaults pass at the end of Build.
            world.scoreMappings = Array.ConvertAll(new[] { PickupType.World_Color, PickupType.Star, PickupType.Coin, PickupType.Note,
                PickupType.Treasure, PickupType.Relic, PickupType.Color_Orb }, t => new WorldMap.PickupScoreMappings { pickupType = t });
            // The world dictionary takes the prefab entries in the order BuildPrefabs puts them,
            // not sorted by ID.
            dictionary.objectList = BuildPrefabs();

            map.tileSize = 1;
            map.differenceThreshold = 0.6f;
            // Both quality depths equal the camera's height of 7, matching the Game object and
            // Main Camera placed at y = depth.
            map.lowQuality_worldDepth = map.highQuality_worldDepth = depth;
            map.highQuality_widthBuffer = map.highQuality_heightBuffer = 2;
            map.highQuality_material = new Material { name = "Ground (High)" };
            map.lowQuality_material = new Material { name = "Ground (Low)" };
            // A straight line from (0,0) to (1,1), so an input of 0.5 maps to 0.5.
            map.colorCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            // These three references tie the controller to the cinematic, board and world built
            // above. They are set directly here, since Defaults only fills empty strings,
            // collections and serializable classes.
            controller.openingCinematic = opening;
            controller.gameMap = map;
            controller.worldMap = world;

            // Time of day: four short phases.
            time.targetLight = sun;
            time.phaseDuration = 20;
            time.phaseTransitionTime = 2;
            // Each entry is derived by Phase below from one base colour, intensity and fog flag.
            // Fog is on only for Twilight and Evening.
            time.timePhases = new[]
            {
                Phase(TimeOfDay.Morning, new Color(0.9f, 0.8f, 0.7f), 0.8f, false),
                Phase(TimeOfDay.Day, Color.white, 1f, false),
                Phase(TimeOfDay.Twilight, new Color(0.9f, 0.5f, 0.4f), 0.6f, true),
                Phase(TimeOfDay.Evening, new Color(0.3f, 0.3f, 0.6f), 0.3f, true),
            };

            // Audio: effects by key and the ground ambience for each time of day.
            audio.soundEffects = Array.ConvertAll(new[] { "DIALOGUE_START", "DIALOGUE_END", "Star_Launch", "Step", "Rustle", "GrassCut",
                "Pickup", "Spawn", "Chime", "Reveal" }, k => new AudioManager.SoundEffect { key = k, clip = Sound(k) });
            // Clip names join the enum name with a suffix, such as "Morning Grey" and "Morning
            // Colour". That gives eight ambience clips for the four times of day.
            audio.ambiences = Array.ConvertAll(new[] { TimeOfDay.Morning, TimeOfDay.Day, TimeOfDay.Twilight, TimeOfDay.Evening },
                t => new CaS_AudioManager.Ambience { timeOfDay = t, greyClip = Sound(t + " Grey"), colorClip = Sound(t + " Colour") });

            // The particles are a child of the Game object, placed 3 units above the ground plane.
            weather.weatherParticles = Add<ParticleSystem>(Obj("Weather Particles", game.transform, new Vector3(0, 3, 0)));

            BuildDialogue(dialogue);
            BuildStatistics(stats, leading);

            // This runs after every explicit assignment above, so it fills only fields still left
            // null. It covers every component made through Add, including those on prefabs and UI
            // objects.
            foreach (Component c in added) Defaults(c, 0);
        }

        // ---- UI ----
        static Vector3 UI(float px, float py) => uiCamera.ScreenToWorldPoint(new Vector3(px, py, 1));

        /// <summary>
        /// The whole UI tree hangs under a root at height 1000, away from the world, with its own
        /// camera at that root. The screen positions used below span x from 0 to 1280.
        /// </summary>
        static CaS_UILayout BuildUI()
        {
            GameObject root = Obj("UI", null, new Vector3(0, 1000, 0));
            // uiCamera must be assigned here, before the first UI() call on the next lines. UI()
            // converts a screen point to a world point one unit in front of this camera.
            uiCamera = Add<Camera>(Obj("UI Camera", root.transform, root.transform.position));
            CaS_UILayout ui = Add<CaS_UILayout>(root);
            ui.UICamera = uiCamera;
            Transform t = root.transform;
            // The left and right anchors sit at the screen's left edge (x 0) and right edge (x
            // 1280). The skip hub and achievement indicator hang from the left anchor; the score
            // indicator and score hub hang from the right.
            Transform left = Obj("Left Anchor", t, UI(0, 360)).transform, right = Obj("Right Anchor", t, UI(1280, 360)).transform;

            // Passing a text makes Hub add a "Text" label at the hub's own screen point. Hubs
            // built with null get their labels set up by hand instead.
            ui.title = Hub<UIElement>("Title", t, 640, 450, "Colour the world\nTap to begin");
            ui.initializationHub = Hub<InitializationHub>("Initialization Hub", t, 640, 360, "...");
            ui.inputHelpHub = Hub<UIElement>("Input Help Hub", t, 640, 620, "Arrows or hold the mouse to walk, keys 1-9 play the lyre");
            TextHub saved = ui.savedHub = Hub<TextHub>("Saved Hub", t, 640, 560, null);
            saved.dialogue = Label(saved.transform, "Text", UI(640, 560), "");
            AnnouncementHub announcement = ui.announcementHub = Hub<AnnouncementHub>("Announcement Hub", t, 640, 500, null);
            announcement.announcementText = Label(announcement.transform, "Text", UI(640, 500), "");
            // The background renderer goes on the hub's own object, with a new material named
            // "Announcement".
            announcement.backgroundRenderer = Renderer(announcement.gameObject, "Announcement");

            DialogueHub dialogueHub = ui.dialogueHub = Hub<DialogueHub>("Dialogue Hub", t, 640, 150, null);
            // Typed pairs a TextElement with a TextMesh on the same object. The dialogue
            // background renderer sits on the hub object, not on that element.
            dialogueHub.dialogueElement = Typed(dialogueHub.transform, "Dialogue", 640, 150);
            dialogueHub.dialogueElement.dialogueRenderer = Renderer(dialogueHub.gameObject, "Dialogue Background");

            SkipIntroHub skip = ui.skipHub = Hub<SkipIntroHub>("Skip Hub", left, 100, 650, null);
            // Buttons are labels with a thin box collider, placed at the given screen point.
            skip.skipObject = Button(skip.transform, "Skip", 100, 650);
            ui.achievementIndicator = Hub<UIElement>("Achievement Indicator", left, 80, 80, "Goals");
            // The indicator gets the same small collider a button has, while keeping its "Goals"
            // text label as a child.
            Box(ui.achievementIndicator.gameObject);
            ui.scoreIndicator = Hub<UIElement>("Score Indicator", right, 1200, 80, "Score");
            Box(ui.scoreIndicator.gameObject);

            ScoreHub score = ui.scoreHub = Hub<ScoreHub>("Score Hub", right, 1100, 400, null);
            // Entries start at screen y 640 and step down by 40 per row, as ScoreEntries lays them
            // out.
            score.scoreEntries = ScoreEntries(score.transform, 1100, 640);

            AchievementHub achievements = ui.achievementHub = Hub<AchievementHub>("Achievement Hub", t, 640, 620, null);
            Transform a = achievements.transform;
            // Each hub camera created here starts at the UI camera's position. The game-over
            // camera below starts disabled.
            achievements.achievementCamera = Add<Camera>(Obj("Achievement Camera", a, uiCamera.transform.position));
            achievements.title = Label(a, "Title", UI(640, 680), "Goals").gameObject;
            achievements.nodeBind = Obj("Nodes", a, a.position).transform;
            achievements.achievementNodeInterval = 0.2f;
            achievements.scrollSpeed = 1f;
            achievements.lower_ScrollBuffer = 0.1f;
            achievements.button_close = Button(a, "Close", 1150, 650);
            achievements.button_scrollUp = Button(a, "Up", 1150, 450);
            achievements.button_scrollDown = Button(a, "Down", 1150, 270);
            achievements.button_restart = Button(a, "Restart", 300, 60);
            achievements.button_exit = Button(a, "Exit", 640, 60);
            achievements.audioToggle = Button(a, "Sound", 980, 60);
            achievements.strikethrough = Label(a, "Sound Off", UI(980, 30), "----").gameObject;
            // The node is built with Prefab rather than Obj, so it is a template object and not
            // part of the UI tree.
            GameObject node = Prefab("Achievement Node");
            AchievementNode n = Add<AchievementNode>(node);
            // The node object starts at the origin, so the world positions passed to Label here
            // equal local offsets: the score sits 0.3 to the right of the description.
            n.achievementText = Label(node.transform, "Description", new Vector3(0, 0, 0), "");
            n.scoreText = Label(node.transform, "Score", new Vector3(0.3f, 0, 0), "");
            n.strikethrough = Label(node.transform, "Strike", Vector3.zero, "----").gameObject;
            n.strikeScale = n.strikethrough.transform;
            // The name must match the clip that the next line adds to the strikethrough object's
            // Animation.
            n.anim_Completed = "Strike";
            Anim(n.strikethrough, ("Strike", 0.5f));
            achievements.prefab_AchievementNode = n;

            GameOverHub over = ui.gameOverHub = Hub<GameOverHub>("Game Over Hub", t, 640, 360, null);
            over.gameOverCamera = Add<Camera>(Obj("Game Over Camera", over.transform, uiCamera.transform.position));
            over.gameOverCamera.enabled = false;
            over.button_restart = Button(over.transform, "Play Again", 500, 100);
            over.button_exit = Button(over.transform, "Quit", 780, 100);
            over.summaryText = Typed(over.transform, "Summary", 640, 500);
            over.salutationText = Typed(over.transform, "Salutation", 640, 440);
            over.scoreEntries = ScoreEntries(over.transform, 640, 380);
            // Both keys match dialogue units that BuildDialogue defines with the same names.
            over.dialogue_SummaryKey = "Summary";
            over.dialogue_SalutationKey = "Salutation";

            // The brain hub floats over the world, beside the object it names.
            GameObject brainObject = Obj("Brain Hub", null, Vector3.zero);
            BrainHub brain = ui.brainHub = Add<BrainHub>(brainObject);
            // Each Tag row r sits at z = -0.3·r, with its value label 1 unit to the right. For
            // example, row 3 ("Colours") has its label at z -0.9 and its value at (1, 0, -0.9).
            // These are world points, since the brain object is at the origin.
            brain.targetName = Label(brainObject.transform, "Name", Vector3.zero, "");
            (brain.tag_Emotion, brain.currentEmotion) = Tag(brainObject.transform, "Mood", 1);
            (brain.tag_Stars, brain.starCount) = Tag(brainObject.transform, "Stars", 2);
            (brain.tag_Colors, brain.colorCount) = Tag(brainObject.transform, "Colours", 3);
            (brain.tag_Squares, brain.squareCount) = Tag(brainObject.transform, "Squares", 4);
            (brain.tag_Interactions, brain.interactionCount) = Tag(brainObject.transform, "Meetings", 5);

            ui.scoreAppearTime = 3;
            ui.savedAppearTime = 4;
            ui.announcementAppearTime = 4;
            ui.helpShowTime = 6;
            // "Welcome" matches one of the dialogue units defined in BuildDialogue.
            ui.dKey_Message = "Welcome";
            return ui;
        }

        /// <summary>
        /// Every hub gets the same 0.2 appear and disappear times. The optional label shares the
        /// hub's screen point.
        /// </summary>
        static T Hub<T>(string name, Transform parent, float px, float py, string text) where T : UIElement
        {
            T hub = Add<T>(Obj(name, parent, UI(px, py)));
            hub.appearTime = hub.disappearTime = 0.2f;
            if (text != null) Label(hub.transform, "Text", UI(px, py), text);
            return hub;
        }

        /// <summary>
        /// The button's object is its label, named and titled with the button text. The collider is
        /// added to that same object.
        /// </summary>
        static GameObject Button(Transform parent, string text, float px, float py)
        {
            GameObject go = Label(parent, text, UI(px, py), text).gameObject;
            Box(go);
            return go;
        }

        /// <summary>
        /// The collider is 0.1 × 0.1 units and 0.01 deep.
        /// </summary>
        static void Box(GameObject go) => go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.01f);

        /// <summary>
        /// Position is a world point, because Obj assigns transform.position after parenting.
        /// </summary>
        static TextMesh Label(Transform parent, string name, Vector3 position, string text)
        {
            TextMesh mesh = Obj(name, parent, position).AddComponent<TextMesh>();
            mesh.text = text;
            return mesh;
        }

        /// <summary>
        /// Text appears at 0.03 per letter, wraps at 40 characters, and uses 1.5 for timeToLife.
        /// </summary>
        static TextElement Typed(Transform parent, string name, float px, float py)
        {
            TextElement text = Add<TextElement>(Obj(name, parent, UI(px, py)));
            text.textMesh = text.gameObject.AddComponent<TextMesh>();
            text.timePerLetter = 0.03f;
            text.timeToLife = 1.5f;
            text.charactersPerLine = 40;
            return text;
        }

        /// <summary>
        /// Each call makes a new material carrying the given name, so no two renderers share one.
        /// </summary>
        static MeshRenderer Renderer(GameObject go, string material)
        {
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material { name = material };
            return renderer;
        }

        /// <summary>
        /// Six rows, one per type; Color_Orb has no row here, unlike the seven scoreMappings in
        /// Build. In each row the name label is 90 left of px, the score at px, and the total 60
        /// right of it.
        /// </summary>
        static ScoreHub.ScoreEntry[] ScoreEntries(Transform parent, float px, float py)
        {
            PickupType[] types = { PickupType.World_Color, PickupType.Star, PickupType.Coin, PickupType.Note, PickupType.Treasure, PickupType.Relic };
            return Array.ConvertAll(types, type =>
            {
                // IndexOf gives the row index because the six types are distinct. With py 380,
                // Relic (index 5) lands at y 180.
                float y = py - 40 * Array.IndexOf(types, type);
                // World_Color is shown as "World %"; every other type shows its enum name.
                Label(parent, type + " Label", UI(px - 90, y), type == PickupType.World_Color ? "World %" : type.ToString());
                return new ScoreHub.ScoreEntry { pickupType = type, scoreText = Label(parent, type + " Score", UI(px, y), ""),
                    totalText = Label(parent, type + " Total", UI(px + 60, y), "") };
            });
        }

        /// <summary>
        /// Returns the caption's GameObject and the empty value TextMesh, ready for the tuple
        /// assignments in BuildUI.
        /// </summary>
        static (GameObject, TextMesh) Tag(Transform parent, string label, int row)
        {
            Vector3 p = new Vector3(0, 0, -0.3f * row);
            return (Label(parent, label, p, label).gameObject, Label(parent, label + " Value", p + new Vector3(1, 0, 0), ""));
        }

        // ---- Prefabs, by world dictionary ID (grass is GameMap.plantID 16, the lyre node SequentialInput.lyreID 38) ----
        static Entry[] BuildPrefabs()
        {
            // Entries collect in Put order, which is the order the world dictionary receives.
            var entries = new List<Entry>();
            // By default a prefab gets a totalSpawns of -1, a closest proximity of 0 and a
            // furthest of 1, unless a call passes others.
            void Put(int id, TileBoundObject tbo, EntryType type, int cap = -1, float near = 0, float far = 1) =>
                entries.Add(new Entry { ID = id, tileObject = tbo, entryType = type, totalSpawns = cap, n_closestProximity = near, n_furthestProximity = far });

            // One burst effect prefab is shared by the four generic pickups and the relic; the
            // colour orb has its own particle effect.
            PickupEffect burst = Effect("Pickup Burst");
            // Cinematic pickups keep their object (destroyOnReplace is false) and get a one-phase
            // cinematic keyed by the type name. For example, Treasure plays the "Treasure" line.
            GenericPickup Pickup(string name, PickupType type, string total, bool cinematic)
            {
                // One colour gives a 2-vertex model with one colour component. A brain height of 0
                // means no brain bind.
                GenericPickup p = Tbo<GenericPickup>(name, 1, 0, ("Spin", 1f), ("Glow", 0.5f));
                p.idleAnimations = new[] { "Spin" };
                p.pickupType = type;
                p.masterTotalKey = total;
                p.audio_SpawnKey = "Spawn";
                p.audio_PickupKey = "Pickup";
                p.pickupEffect_Prefab = burst;
                p.destroyOnReplace = !cinematic;
                if (cinematic) p.pickupCinematic = Cine(p.transform, "Cinematic", p.animationTarget, "Glow", type.ToString());
                return p;
            }
            // IDs 11 to 14 are the generic pickups. Notes are capped at 12 spawns and treasures at
            // 6; stars and coins keep the default cap.
            Put(11, Pickup("Star", PickupType.Star, "StarsCollected", false), EntryType.Pickup);
            Put(12, Pickup("Coin", PickupType.Coin, "CoinsCollected", false), EntryType.Pickup);
            Put(13, Pickup("Note", PickupType.Note, "NotesCollected", false), EntryType.Pickup, 12);
            Put(14, Pickup("Treasure", PickupType.Treasure, "TreasureFound", true), EntryType.Pickup, 6);

            // The relic is built on its own, because RelicPickup also carries the relic part
            // prefabs and a creator component.
            RelicPickup relic = Tbo<RelicPickup>("Relic", 1, 0, ("Spin", 1f), ("Glow", 0.5f));
            relic.idleAnimations = new[] { "Spin" };
            relic.pickupType = PickupType.Relic;
            relic.masterTotalKey = "RelicsFound";
            relic.audio_PickupKey = "Pickup";
            relic.pickupEffect_Prefab = burst;
            relic.pickupCinematic = Cine(relic.transform, "Cinematic", relic.animationTarget, "Glow", "Relic");
            RelicPickup_Creator creator = Add<RelicPickup_Creator>(relic.gameObject);
            creator.relicScale = 1;
            // Each tuple gives the part name, first name and second name; thirdName is left empty.
            relic.relics = Array.ConvertAll(new[] { ("Horn", "Old", "Horn"), ("Bell", "Bright", "Bell"), ("Crown", "Lost", "Crown") }, r =>
            {
                GameObject part = Prefab("Relic " + r.Item1);
                // Each part gets a 4-vertex model child but no colour component.
                Model(part.transform, 4);
                RelicComponent c = Add<RelicComponent>(part);
                (c.firstName, c.secondName, c.thirdName) = (r.Item2, r.Item3, "");
                return part;
            });
            // The creator's list is built from relic.relics, so index i in each refers to the same
            // part.
            creator.relicComponents = Array.ConvertAll(relic.relics, r => r.GetComponent<RelicComponent>());
            // ID 15, capped at 3 spawns. The pedestal's pedestalObjectID below points at this same
            // ID.
            Put(15, relic, EntryType.Pickup, 3);

            ColorPickup orb = Tbo<ColorPickup>("Colour Orb", 1, 0, ("Spin", 1f));
            orb.idleAnimations = new[] { "Spin" };
            orb.pickupType = PickupType.Color_Orb;
            orb.audio_PickupKey = "Pickup";
            // The orb's effect is a particle prefab with DestroyParticle, not the shared burst.
            orb.pickupEffect_Prefab = Particles("Orb Sparkle", 0.5f).AddComponent<DestroyParticle>();
            Put(17, orb, EntryType.Other);

            // With zero colours, Tbo still makes a 2-vertex model (Math.Max) but adds no
            // ColorableEntity.
            Plant grass = Tbo<Plant>("Grass", 0, 0);
            grass.plantMaterial = new Material { name = "Grass" };
            (grass.minimumGrowths, grass.maximumGrowths) = (2, 5);
            (grass.minimumPlantWidth, grass.maximumPlantWidth) = (0.1f, 0.2f);
            (grass.minimumPlantHeight, grass.maximumPlantHeight) = (0.2f, 0.4f);
            (grass.minimumTimeToGrow, grass.maximumTimeToGrow) = (1, 2);
            (grass.minimumTimeToRegrow, grass.maximumTimeToRegrow) = (2, 4);
            grass.maximumOffset = 0.05f;
            // 11 and 12 are the star and coin IDs put above.
            grass.spawnIndices = new[] { 11, 12 };
            grass.audio_GrassCut = "GrassCut";
            grass.saveable = false;
            // ID 16 is the grass entry the section comment names.
            Put(16, grass, EntryType.Other);

            PlayerObject player = Tbo<PlayerObject>("Player", 1, 0, ("Walk", 0.25f), ("Bump", 0.3f));
            player.walkSpeed = 0.25f;
            player.movementAnimations = new[] { "Walk" };
            player.interactionAnimations = new[] { "Bump" };
            player.movementPerColor = 10;
            player.audio_MovementCompleteKey = "Step";
            (player.stat_LeaveHome, player.stat_FindStar, player.stat_ColorPickup) = ("LeaveHome", "FindStar", "ColorPickup");
            // The lyre is built as a child of the player prefab.
            player.lyreInput = Lyre(player.transform);
            Put(0, player, EntryType.Player);

            // Four colours give an 8-vertex model with four colour components, and a brain bind 1
            // unit up.
            SceneryObject tree = Tbo<SceneryObject>("Tree", 4, 1, ("Jostle", 0.5f));
            tree.sceneryType = SceneryObject.SceneryType.Scenery_Tree;
            tree.interactionAnimations = new[] { "Jostle" };
            // 11, 12 and 17 are the star, coin and colour orb IDs.
            tree.pickupObjectIDs = new[] { 11, 12, 17 };
            tree.audio_InteractionKey = "Rustle";
            tree.objectNameKeys = new[] { "TreeName" };
            tree.groundLight = Lamp(tree.transform);
            Put(1, tree, EntryType.Ancient_Trees);

            // The diamond root has zero colours; each phase prefab built below carries its own
            // ColorableEntity.
            DiamondNode diamond = Tbo<DiamondNode>("Diamond Node", 0, 1, ("Pulse", 0.3f));
            diamond.interactionAnimations = new[] { "Pulse" };
            diamond.pickupObjectIDs = new[] { 17 };
            diamond.audio_Spawn = diamond.audio_InteractionKey = "Chime";
            diamond.objectNameKeys = new[] { "DiamondName" };
            diamond.prefab_Phases = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                // Phase i has a crystal of 2 + i vertices (2, 3 and 4), animated by its own "Grow"
                // clip. Its one colour component covers vertices 0 and 1.
                GameObject phase = Prefab("Diamond Phase " + i);
                DiamondNodePhase p = Add<DiamondNodePhase>(phase);
                MeshFilter crystal = Model(phase.transform, 2 + i, ("Grow", 0.4f));
                p.animationTarget = crystal.gameObject;
                p.spawnAnimation = "Grow";
                p.spawnParticle = Particles(phase.transform, "Sparkle", 0.3f);
                p.diamondEntity = Colorable(phase, crystal, 1);
                diamond.prefab_Phases[i] = phase;
            }
            // ID 3, capped at 4 spawns, with a closest proximity of 0.2.
            Put(3, diamond, EntryType.Scenery, 4, 0.2f);

            PedestalNode pedestal = Tbo<PedestalNode>("Pedestal", 0, 1, ("Sink", 1f));
            pedestal.interactionAnimations = new[] { "Sink" };
            // 15 is the relic's dictionary ID.
            pedestal.pedestalObjectID = 15;
            pedestal.pedestalParticles = Particles(pedestal.transform, "Dust", 1f);
            pedestal.objectNameKeys = new[] { "PedestalName" };
            pedestal.saveable = false;
            Put(4, pedestal, EntryType.Scenery, 4, 0.2f);

            // A single star prefab, with a float animation and twinkle particles, is shared by all
            // three creatures through prefab_SpawnStar.
            GameObject spawnStar = Prefab("Given Star");
            Anim(spawnStar, ("Float", 0.5f)).clip = Clip("Float", 0.5f);
            Particles(spawnStar.transform, "Twinkle", 0.3f);
            // Every creature gets one colour, a brain bind at height 1, and the Walk, Bump and
            // Talk clips. Its dialogue cinematic plays Talk and has one phase per key given.
            T Creature<T>(string name, IntelligentPathingEntity.EntityType type, string stat, float decide, params string[] keys) where T : IntelligentPathingEntity
            {
                T c = Tbo<T>(name, 1, 1, ("Walk", 0.25f), ("Bump", 0.3f), ("Talk", 0.5f));
                c.entityType = type;
                c.walkSpeed = 0.25f;
                c.pathDecisionTime = decide;
                c.movementAnimations = new[] { "Walk" };
                c.interactionAnimations = new[] { "Bump" };
                c.stat_InteractedWithPlayer = stat;
                c.prefab_SpawnStar = spawnStar;
                c.dialogueCinematic = Cine(c.transform, "Dialogue", c.animationTarget, "Talk", keys);
                return c;
            }
            IntelligentPathingEntity friend = Creature<IntelligentPathingEntity>("Friend", IntelligentPathingEntity.EntityType.Frog, "FriendsMet", 1.5f, "", "FriendLine");
            friend.canReceiveStar = true;
            // The generator mapping in BuildDialogue matches the name "Friend(Clone)", which is
            // the name Unity gives an instance of this "Friend" prefab.
            friend.nameFromGenerator = true;
            Put(5, friend, EntryType.Friend, -1, 0.2f);

            PlayerStalker stalker = Creature<PlayerStalker>("Stalker", IntelligentPathingEntity.EntityType.None, "StalkersMet", 1, "");
            stalker.greyscale = true;
            // starCountToColor is 2. The stat_Inspired key matches the StalkersInspired statistic.
            stalker.starCountToColor = 2;
            stalker.stat_Inspired = "StalkersInspired";
            stalker.objectNameKeys = new[] { "StalkerName" };
            Put(6, stalker, EntryType.Stalker, -1, 0.2f);

            Critter critter = Creature<Critter>("Critter", IntelligentPathingEntity.EntityType.Bee, "CrittersGreeted", 0.5f, "");
            critter.greyName = critter.colorName = "Critter";
            critter.objectNameKeys = new[] { "CritterName" };
            Put(7, critter, EntryType.Critter);

            AncientObject cube = Tbo<AncientObject>("Ancient Cube", 4, 1, ("Glow", 0.5f));
            cube.interactionCinematic = Cine(cube.transform, "Cinematic", cube.animationTarget, "Glow", "Cube1", "Cube2");
            cube.objectNameKeys = new[] { "CubeName" };
            // ID 8, at most one spawn, with a furthest proximity of 0.2 instead of the default 1.
            Put(8, cube, EntryType.Ancient_Cube, 1, 0, 0.2f);

            AncientStar ancientStar = Tbo<AncientStar>("Ancient Star", 4, 1, ("Glow", 0.5f), ("Launch", 1f));
            ancientStar.objectNameKeys = new[] { "StarName" };
            ancientStar.anim_LaunchStar = "Launch";
            ancientStar.launchParticles = Particles(ancientStar.transform, "Launch Sparks", 1f);
            // 11 is the star pickup's ID.
            ancientStar.starID = 11;
            // Two mappings: the finale, with threshold 0.05, is listed first, and the hint, with
            // threshold -1, second.
            ancientStar.cinematicMappings = new[]
            {
                new AncientStar.CinematicMapping { threshold = 0.05f, cinematic = Cine(ancientStar.transform, "Finale", ancientStar.animationTarget, "Glow", "StarFinale") },
                new AncientStar.CinematicMapping { threshold = -1, cinematic = Cine(ancientStar.transform, "Hint", ancientStar.animationTarget, "Glow", "StarHint") },
            };
            Put(9, ancientStar, EntryType.Ancient_Star, 1);

            AncientObject reunited = Tbo<AncientObject>("Reunion", 4, 1, ("Glow", 0.5f));
            reunited.interactionCinematic = Cine(reunited.transform, "Cinematic", reunited.animationTarget, "Glow", "Reunion");
            reunited.objectNameKeys = new[] { "ReunitedName" };
            // The reunion uses the default spawn cap and proximities.
            Put(10, reunited, EntryType.Cube_And_Star);

            // Flood nodes take IDs 38 and 39. The lyre node's 38 is the ID the section comment
            // ties to SequentialInput.
            LyreNode lyreNode = Flood<LyreNode>("Lyre Node");
            lyreNode.floodSensitivity = 0.3f;
            Put(38, lyreNode, EntryType.Other);
            FireNode fire = Flood<FireNode>("Fire Node");
            // Two keys blend from red-orange at 0 to yellow-orange at 1, both fully opaque.
            fire.fireColor = new Gradient();
            fire.fireColor.SetKeys(new[] { new GradientColorKey(new Color(1, 0.3f, 0), 0), new GradientColorKey(new Color(1, 0.8f, 0), 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            fire.floodSensitivity = 1;
            fire.removeGrassOnFill = false;
            Put(39, fire, EntryType.Other);
            // The order is 11–15, 17, 16, 0, 1, 3, 4, 5–10, 38, 39. ID 2 is never put.
            return entries.ToArray();
        }

        /// <summary>A tile object prefab: a model with its clips, colour components, a brain bind.</summary>
        static T Tbo<T>(string name, int colours, float brainHeight, params (string, float)[] clips) where T : TileBoundObject
        {
            // Prefab creates the object at the origin, so the later world positions given to Obj
            // equal local offsets.
            GameObject go = Prefab(name);
            T tbo = Add<T>(go);
            // The vertex count is max(2, 2·colours): 0 or 1 colour gives 2, and 4 gives 8. That is
            // exactly what Colorable's pairs 2i and 2i+1 need.
            MeshFilter model = Model(go.transform, Math.Max(2, colours * 2), clips);
            // Both the animation target and the rotation transform are the Model child, not the
            // prefab root.
            tbo.animationTarget = model.gameObject;
            tbo.rotationTransform = model.transform;
            if (colours > 0) Colorable(go, model, colours);
            if (brainHeight > 0) tbo.brainBind = Obj("Brain Bind", go.transform, new Vector3(0, brainHeight, 0)).transform;
            return tbo;
        }

        /// <summary>
        /// Every flood node gets four colours, no brain bind, a fill radius of 5, and is not
        /// saveable.
        /// </summary>
        static T Flood<T>(string name) where T : FloodFillNode
        {
            T node = Tbo<T>(name, 4, 0, ("Appear", 0.3f));
            node.appearAnimations = new[] { "Appear" };
            node.animationSpeed = 1;
            node.animationVariance = 0.2f;
            node.maxFillRadius = 5;
            node.saveable = false;
            node.prefab_particleSystem = Particles(name + " Particles", 0.3f);
            // The particle prefab gets a DestroyParticle with useAssetPool set.
            node.prefab_particleSystem.AddComponent<DestroyParticle>().useAssetPool = true;
            return node;
        }

        /// <summary>
        /// Since the player prefab is at the origin, the lyre sits at world y 0.5.
        /// </summary>
        static SequentialInput Lyre(Transform player)
        {
            GameObject go = Obj("Lyre", player, new Vector3(0, 0.5f, 0));
            SequentialInput lyre = Add<SequentialInput>(go);
            MeshFilter strings = go.AddComponent<MeshFilter>();
            // A 2-vertex mesh, matching the single colour component added next.
            strings.sharedMesh = Mesh(2);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Lyre" };
            Colorable(go, strings, 1);
            Anim(go, ("Strum", 0.5f));
            lyre.anim_Completion = "Strum";
            lyre.inputBinds = new Transform[4];
            // Obj takes world positions, so the four binds sit at x -0.3, -0.1, 0.1 and 0.3, at
            // world y 0.8. That is 0.3 above the lyre.
            for (int i = 0; i < 4; i++) lyre.inputBinds[i] = Obj("Note Bind " + i, go.transform, new Vector3(0.2f * i - 0.3f, 0.8f, 0)).transform;
            // Nine colours, the same count as the keys 1-9 named in the help text.
            lyre.colorBinds = new[] { Color.red, new Color(1, 0.5f, 0), new Color(1, 1, 0), new Color(0, 1, 0), new Color(0, 1, 1),
                new Color(0, 0, 1), new Color(0.5f, 0, 1), new Color(1, 0, 1), new Color(1, 0, 0.5f) };
            lyre.maxTime = 3000;
            lyre.maxDiscrepancyRate = 0.5f;
            GameObject note = Prefab("Note");
            note.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Note" };
            // A single mapping, using the Note prefab with an interval of 0.
            lyre.nodeMappings = new[] { new SequentialInput.NodeMapping { node_prefab = Add<InputNode>(note), interval = 0 } };
            return lyre;
        }

        /// <summary>
        /// Both the light and the glow object start switched off.
        /// </summary>
        static GroundLight Lamp(Transform parent)
        {
            GroundLight lamp = Add<GroundLight>(Obj("Ground Light", parent, new Vector3(0, 0.2f, 0)));
            lamp.light_GroundLight = lamp.gameObject.AddComponent<Light>();
            lamp.light_GroundLight.enabled = false;
            GameObject glow = Obj("Glow", lamp.transform, new Vector3(0, 0.2f, 0));
            lamp.object_GroundLight = Renderer(glow, "Glow");
            glow.SetActive(false);
            return lamp;
        }

        static PickupEffect Effect(string name)
        {
            GameObject go = Prefab(name);
            AnimateAndDestroy effect = Add<AnimateAndDestroy>(go);
            effect.animationTarget = go;
            // The Animation holds a "Burst" clip, and a second clip instance with the same name is
            // set as its default.
            Anim(go, ("Burst", 0.5f)).clip = Clip("Burst", 0.5f);
            effect.targetRenderer = Renderer(go, "Burst");
            return effect;
        }

        /// <summary>
        /// A null name puts the system on the prefab object itself, with playOnAwake on. Named
        /// children made by the overload below have playOnAwake off.
        /// </summary>
        static GameObject Particles(string name, float duration) => Particles(Prefab(name).transform, null, duration).gameObject;

        static ParticleSystem Particles(Transform parent, string name, float duration)
        {
            // A null name means the parent object itself; otherwise a named child is created at
            // the parent's position.
            ParticleSystem ps = (name == null ? parent.gameObject : Obj(name, parent, parent.position)).AddComponent<ParticleSystem>();
            ps.duration = duration;
            ps.playOnAwake = name == null;
            return ps;
        }

        /// <summary>
        /// Every phase uses the audio key "Reveal". A null clip gives each phase an empty animation
        /// list instead of a null one.
        /// </summary>
        static Cinematic Cine(Transform parent, string name, GameObject target, string clip, params string[] keys)
        {
            GameObject go = Obj(name, parent, Vector3.zero);
            Cinematic cinematic = Add<Cinematic>(go);
            cinematic.animationTarget = target;
            cinematic.cinematicPhases = Array.ConvertAll(keys, k => new CinematicPhase
                { dialogueKey = k, audioKey = "Reveal", cinematicAnimation = clip == null ? new string[0] : new[] { clip } });
            // The cinematic object starts inactive.
            go.SetActive(false);
            return cinematic;
        }

        // ---- Dialogue and statistics ----
        static void BuildDialogue(DialogueManager dialogue)
        {
            // The generator is a child of the dialogue manager's object. Its four first parts and
            // four last parts allow 16 combined names.
            NameGenerator names = Add<NameGenerator>(Obj("Name Generator", dialogue.transform, Vector3.zero));
            names.firstParts = new[] { "Mo", "Pi", "Lu", "Ka" };
            names.lastParts = new[] { "bli", "ra", "no", "mi" };
            dialogue.generatorMappings = new[] { new DialogueManager.GeneratorMapping { entityNames = new[] { "Friend(Clone)" }, generator = names } };
            // In each array the first item is the unit's key and the rest are its entries. For
            // example, "TreeName" has three names.
            string[][] lines =
            {
                new[] { "Intro1", "Long ago the star fell, and the land lost its colour." },
                new[] { "Intro2", "Walk, and the ground remembers your colour." },
                new[] { "Intro3", "Find the star at the heart of the world." },
                new[] { "Welcome", "Welcome, wanderer." },
                new[] { "FriendLine", "Hello! What lovely colours.", "Have you seen the star?" },
                new[] { "Stalker", "Give me a star..." },
                new[] { "ColorStalker", "I can see colour again!" },
                new[] { "Critter", "Bzz!" },
                new[] { "Treasure", "A treasure glitters in the grass." },
                new[] { "Relic", "A relic of the old world." },
                new[] { "Cube1", "The ancient cube hums softly." },
                new[] { "Cube2", "It longs for its star." },
                new[] { "StarHint", "The star is dim. Bring colour to the world." },
                new[] { "StarFinale", "The star blazes and leaps into the sky!" },
                new[] { "Reunion", "The cube and the star are together again." },
                new[] { "Summary", "You brought colour back to the world." },
                new[] { "Salutation", "Thank you for playing." },
                new[] { "TreeName", "Old Oak", "Silver Birch", "Tall Pine" },
                new[] { "DiamondName", "Crystal" },
                new[] { "PedestalName", "Pedestal" },
                new[] { "StalkerName", "Shade" },
                new[] { "CritterName", "Bee" },
                new[] { "CubeName", "Ancient Cube" },
                new[] { "StarName", "Fallen Star" },
                new[] { "ReunitedName", "Reunion Stone" },
            };
            // l[1..] slices off the key, so a two-item array gives one entry. Every unit is white
            // and Incremental.
            dialogue.dialogue = Array.ConvertAll(lines, l => new DialogueManager.DialogueUnit
                { entityName = l[0], dialogueEntries = l[1..], dialogueColor = Color.white, dialogueType = DialogueManager.DialogueUnit.DialogueType.Incremental });
        }

        static void BuildStatistics(PlayerStatistics stats, LeadingSystem leading)
        {
            // S fills this list while building the statistics; it becomes the achievement hints.
            var hints = new List<LeadingSystem.AchievementMapping>();
            // The alert flag sets both alertOnChange and trackStatistic. Each goal becomes a
            // tracked achievement and also a "Done: text" hint.
            Stat S(string name, bool alert, int places, params (string id, string text, float value)[] goals)
            {
                foreach (var g in goals) hints.Add(new LeadingSystem.AchievementMapping { achievementID = g.id, notification = "Done: " + g.text, notificationColor = Color.white });
                return new Stat { name = name, alertOnChange = alert, trackStatistic = alert, decimalPlaces = places,
                    achievements = Array.ConvertAll(goals, g => new Achievement { achievementID = g.id, achievementDescription = g.text, achievementValue = g.value, trackAchievement = true }) };
            }
            // Nineteen statistics are defined. Several names match keys set on the prefabs, such
            // as LeaveHome, FindStar and ColorPickup on the player, FriendsMet on the friend, and
            // TreasureFound as the treasure's total key.
            stats.statisticEntries = new[]
            {
                S("GameTime", false, 1, ("Minute", "Wander for a minute", 60)),
                S("CheckAchievement", false, 0, ("Goals", "Look at your goals", 1)),
                S("TreesJostled", false, 0, ("Shaker", "Shake three trees", 3)),
                S("CrittersMet", false, 0, ("Friendly", "Meet a creature", 1)),
                S("LeaveHome", false, 0, ("Wanderer", "Leave home", 1)),
                S("FindStar", false, 0, ("Seeker", "Find the star", 1)),
                S("ColorPickup", false, 0, ("Painter", "Pick up a colour", 1)),
                S("StarReunited", false, 0, ("Reunited", "Reunite the cube and the star", 1)),
                S("StarsCollected", true, 0, ("Stargazer", "Collect five stars", 5)),
                S("CoinsCollected", true, 0),
                S("NotesCollected", true, 0),
                S("TreasureFound", true, 0, ("Treasure", "Find a treasure", 1)),
                S("RelicsFound", true, 0, ("Collector", "Find all three relics", 3)),
                S("FriendsMet", false, 0),
                S("StalkersMet", false, 0),
                S("CrittersGreeted", false, 0),
                S("StalkersInspired", false, 0, ("Inspiring", "Inspire a shade", 1)),
                S("InspiredPercent", false, 2),
                S("rSpawnCount", false, 0),
            };
            // InspiredPercent is produced from StalkersInspired and StalkersMet as a percentage,
            // and is shown with two decimal places.
            stats.statisticTransformations = new[] { new PlayerStatistics.StatisticTransformation { statisticA = "StalkersInspired",
                statisticB = "StalkersMet", targetStatistic = "InspiredPercent", transformationType = PlayerStatistics.StatisticTransformation.TransformationType.As_Percentage } };
            // Reunited is the end-game achievement, so its hint is removed and it gets no "Done:"
            // notification.
            leading.endGameAchievementID = "Reunited";
            hints.RemoveAll(h => h.achievementID == "Reunited");
            leading.achievementMappings = hints;
            // Only GameTime, TreesJostled and LeaveHome get leading notifications, and GameTime's
            // is empty.
            leading.leadingMappings = new List<LeadingSystem.StatisticMapping>
            {
                new LeadingSystem.StatisticMapping { statisticID = "GameTime", notification = "", notificationColor = Color.white },
                new LeadingSystem.StatisticMapping { statisticID = "TreesJostled", notification = "Walk into a tree to shake it", notificationColor = Color.white },
                new LeadingSystem.StatisticMapping { statisticID = "LeaveHome", notification = "Leave home and look for the star", notificationColor = Color.white },
            };
        }

        /// <summary>
        /// Ambient light is the base colour × 0.4 and fog colour × 0.5, alpha included. Evening
        /// (0.3, 0.3, 0.6) gives ambient (0.12, 0.12, 0.24, 0.4). Fog density is 0.02 only when fog
        /// is on.
        /// </summary>
        static TimeSystem.TimePhase Phase(TimeOfDay time, Color light, float intensity, bool fog) => new TimeSystem.TimePhase
        {
            timeOfDay = time, ambientLight = light * 0.4f, fogEnabled = fog, fogColor = light * 0.5f, fogDensity = fog ? 0.02f : 0,
            lightIntensity = intensity, lightColor = light,
        };

        // ---- Building blocks ----
        static GameObject Obj(string name, Transform parent, Vector3 position)
        {
            // Creates a new GameObject with the given name; a null parent leaves it at the root of
            // the scene.
            var go = new GameObject(name);
            // Parenting comes before positioning, and the position is world space. The object
            // lands at the given world point wherever its parent is.
            if (parent != null) go.transform.parent = parent;
            go.transform.position = position;
            return go;
        }

        static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            // The object is created with no parent, at the origin, before EngineHost.MakePrefab is
            // given it.
            EngineHost.MakePrefab(go);
            return go;
        }

        static T Add<T>(GameObject go) where T : Component
        {
            // Recording happens here, which is the only way a component reaches Build's Defaults
            // pass.
            T c = go.AddComponent<T>();
            added.Add(c);
            return c;
        }

        /// <summary>
        /// Points lie on a circle of radius 0.4, with odd indices raised to 0.5. Four vertices give
        /// about (0.4,0,0), (0,0.5,0.4), (-0.4,0,0) and (0,0.5,-0.4), with UVs (0,0), (1,0), (0,1)
        /// and (1,1).
        /// </summary>
        static Mesh Mesh(int vertices)
        {
            var v = new Vector3[vertices];
            var uv = new Vector2[vertices];
            for (int i = 0; i < vertices; i++)
            {
                float a = i * 2 * Mathf.PI / vertices;
                v[i] = new Vector3(0.4f * (float)Math.Cos(a), 0.5f * (i % 2), 0.4f * (float)Math.Sin(a));
                uv[i] = new Vector2(i % 2, i / 2 % 2);
            }
            return new Mesh { vertices = v, uv = uv };
        }

        /// <summary>A child "Model" with a mesh of the given vertex count and an Animation holding the clips.</summary>
        static MeshFilter Model(Transform parent, int vertices, params (string, float)[] clips)
        {
            // The Model child sits at the parent's position, and its material is named after the
            // parent.
            GameObject go = Obj("Model", parent, parent.position);
            MeshFilter filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = Mesh(vertices);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = parent.name };
            // playAutomatically is off, so no clip starts on its own.
            Anim(go, clips).playAutomatically = false;
            return filter;
        }

        static Animation Anim(GameObject go, params (string name, float length)[] clips)
        {
            Animation animation = go.AddComponent<Animation>();
            // Each clip is registered under its own name, which is the name the anim fields
            // elsewhere refer to.
            foreach (var c in clips) animation.AddClip(Clip(c.name, c.length), c.name);
            return animation;
        }

        static AnimationClip Clip(string name, float length) => new AnimationClip { name = name, length = length };
        /// <summary>
        /// Every sound is a placeholder 0.5 long, named by its key.
        /// </summary>
        static AudioClip Sound(string name) => new AudioClip { name = name, length = 0.5f };

        /// <summary>One colour component per pair of vertices.</summary>
        static ColorableEntity Colorable(GameObject go, MeshFilter filter, int components)
        {
            // Component i covers vertices 2i and 2i + 1, each with weight 1. Four components cover
            // vertices 0 to 7.
            ColorableEntity colorable = Add<ColorableEntity>(go);
            colorable.meshFilter = filter;
            colorable.colorableComponents = new ColorableEntity.ColorableComponent[components];
            for (int i = 0; i < components; i++)
            {
                colorable.colorableComponents[i] = new ColorableEntity.ColorableComponent(new[]
                    { new ColorableEntity.VertexEntry(2 * i, 1), new ColorableEntity.VertexEntry(2 * i + 1, 1) });
            }
            return colorable;
        }

        /// <summary>
        /// Fills what the scene leaves unset as Unity's serializer would: empty strings, arrays and
        /// lists, and new instances of serializable classes.
        /// </summary>
        static void Defaults(object o, int depth)
        {
            // The depth limit stops the recursion after six nested levels, even for types that
            // contain themselves.
            if (depth > 6) return;
            // The walk climbs the class chain, stopping at Unity's own assembly or at object, so
            // only game-defined fields are filled. DeclaredOnly visits each field once, at the
            // class that declares it.
            for (Type t = o.GetType(); t != null && t.Assembly != typeof(Component).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Skipped fields are readonly ones, those marked NonSerialized, and non-public
                    // ones without SerializeField. That matches Unity's own serialization rules.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    Type type = f.FieldType;
                    object value = f.GetValue(o);
                    // Only null fields change. A string becomes "", an array becomes length 0, and
                    // a List<T> or qualifying custom class becomes a new instance. Any other type
                    // stays null.
                    if (value == null)
                    {
                        if (type == typeof(string)) value = "";
                        else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                        else if (Custom(type)) value = Activator.CreateInstance(type);
                        f.SetValue(o, value);
                    }
                    // Arrays and lists are walked item by item, since arrays implement IList.
                    // Items of a qualifying custom class get their own pass one level deeper. A
                    // single custom object is recursed into directly.
                    if (value is IList list) { foreach (object item in list) if (item != null && Custom(item.GetType())) Defaults(item, depth + 1); }
                    else if (value != null && Custom(type)) Defaults(value, depth + 1);
                }
            }
        }

        /// <summary>
        /// A class qualifies if it is marked Serializable, is not a UnityEngine.Object, comes from
        /// outside Unity's assembly, and has a public parameterless constructor.
        /// </summary>
        static bool Custom(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(t)
            && t.Assembly != typeof(Component).Assembly && t.GetConstructor(Type.EmptyTypes) != null;
    }
}
