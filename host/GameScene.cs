/*
 * Builds the game scene in code, in dependency order. It loads catalog, theme, balance and wave
 * assets from Resources, and places a camera limited by map bounds, the two cores at x = ∓40,
 * three lanes, each side's slots and a neutral outpost. It then puts every game service on one
 * object and builds the HUD, whose presenters, panels and cards receive the scene objects created
 * earlier. Every serialized field is assigned by name through Scenes.Set, which throws
 * MissingFieldException on a misspelled field. The small helpers below return the component they
 * create, so calls can nest.
 */
using TMPro;
using TorvoRa.NewGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// "Map-Game": the player's base at x = -40 and the enemy altar at x = +40, three lanes between
    /// them (Top z &gt; 0, Mid z = 0, Bottom z &lt; 0), each side's construction slots, a neutral
    /// outpost where the Mid lane crosses x = 0, and the HUD.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Distance of each core from the centre on x, also used as the base position of each
        /// side's slots.
        /// </summary>
        private const float CoreX = 40f;
        private static readonly string[] UpgradePaths = { "Upgrades/Weapons", "Upgrades/Armour", "Upgrades/PriestTraining", "Upgrades/Mechanisms" };

        private static void BuildGame()
        {
            // Resources.Load returns null for a missing asset, and the unit and building loops
            // below then fail on the null catalog.
            GameContentCatalog content = Resources.Load<GameContentCatalog>("GameContentCatalog");
            GameUiTheme theme = Resources.Load<GameUiTheme>("GameUiTheme");

            new GameObject("EventSystem").AddComponent<EventSystem>();
            StrategyCameraBounds bounds = new GameObject("MapBounds").AddComponent<StrategyCameraBounds>();
            // The lane points (|z| up to 16) and the slots (|x| up to 47) lie within 100 by 50
            // around the origin.
            Set(bounds, "manualSize", new Vector3(100f, 10f, 50f));
            // The camera starts over the player's side at x = -30, pitched 52 degrees down toward
            // +z.
            Camera camera = MakeCamera(new Vector3(-30f, 18.9f, -14.8f), Quaternion.Euler(52f, 0f, 0f));
            Set(camera.gameObject.AddComponent<StrategyCameraController>(), "mapBounds", bounds);

            CoreStructure playerBase = MakeCore("PlayerBase", Team.Player, -CoreX);
            CoreStructure enemyAltar = MakeCore("EnemyAltar", Team.Enemy, CoreX);
            MakeLane(LaneId.Top, 1f);
            MakeLane(LaneId.Mid, 0f);
            MakeLane(LaneId.Bottom, -1f);
            MakeSlots("Player", -1f);
            MakeSlots("Enemy", 1f);

            // The outpost sits at the origin, where the Mid lane's straight path crosses x = 0.
            GameObject outpost = Obj("OutpostMid", null, Vector3.zero);
            // Its tower slot is parented to the outpost, so (0, 0, -4) is relative to it, and the
            // slot is owned by neither side.
            ConstructionSlot outpostSlot = MakeSlot("OutpostMidTowerSlot", outpost.transform, SlotKind.Tower, Team.Neutral, new Vector3(0f, 0f, -4f));
            Set(outpostSlot, "availableAtStart", false);
            Set(outpost.AddComponent<OutpostController>(), "towerSlot", outpostSlot);

            // The object is placed 25 units above the player base with renderer bounds of 4 by 3
            // by 8, and starts inactive.
            GameObject hand = Obj("RUK", null, new Vector3(-CoreX, 25f, 0f));
            Set(hand.AddComponent<Renderer>(), "localBounds", new Bounds(new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 8f)));
            hand.SetActive(false);
            DefeatHandCutscene cutscene = new GameObject("DefeatCutscene").AddComponent<DefeatHandCutscene>();

            // Every service GameContext holds, on one object GameBootstrap searches.
            GameObject systems = new GameObject("GameSystems");
            GameBootstrap bootstrap = systems.AddComponent<GameBootstrap>();
            Set(bootstrap, "content", content);
            Set(bootstrap, "balance", Resources.Load<GameBalanceConfig>("GameBalanceConfig"));
            MatchService match = systems.AddComponent<MatchService>();
            systems.AddComponent<GameAudioService>();
            systems.AddComponent<EconomyService>();
            systems.AddComponent<FollowerService>();
            systems.AddComponent<LaneSelectionService>();
            systems.AddComponent<WaveDirector>();
            Set(systems.AddComponent<EnemyWaveDirector>(), "profile", Resources.Load<EnemyWaveProfile>("EnemyWaveProfile"));
            systems.AddComponent<OutpostService>();
            systems.AddComponent<BuildService>();
            systems.AddComponent<UpgradeService>();
            systems.AddComponent<VfxService>();
            systems.AddComponent<PoolService>();
            systems.AddComponent<UnitSpawner>();
            systems.AddComponent<BattleAudioDirector>();
            // Five hotkey entries are filled from the first catalog units; with three units,
            // entries 3 and 4 stay null.
            UnitDefinition[] hotkeyUnits = new UnitDefinition[5];
            for (int i = 0; i < hotkeyUnits.Length && i < content.Units.Count; i++) hotkeyUnits[i] = content.Units[i].Definition;
            Set(systems.AddComponent<DebugHotkeys>(), "units", hotkeyUnits);

            GameObject hud = MakeCanvas("HUD");
            // The HUD canvas is told to create a safe-area child; the panels below are still
            // parented to the canvas itself.
            Set(hud.AddComponent<HudCanvasConfigurator>(), "createSafeAreaChild", true);
            Transform top = Themed(Img("TopBar", hud.transform), theme, UiThemeSpriteRole.TopBar).transform;
            GameHudPresenter presenter = Ui("HudPresenter", hud.transform).AddComponent<GameHudPresenter>();
            // The gold and follower icons come from the global icon library, not from the theme,
            // and are not assigned to any field.
            Img("GoldIcon", top, UiIconLibrary.GetGlobalIcon(UiGlobalIcon.Gold));
            Set(presenter, "goldText", Text("GoldText", top));
            Set(presenter, "incomeText", Text("IncomeText", top));
            Img("FollowersIcon", top, UiIconLibrary.GetGlobalIcon(UiGlobalIcon.Followers));
            Set(presenter, "followersText", Text("FollowersText", top));
            Set(presenter, "followerGrowthText", Text("GrowthText", top));
            Set(presenter, "matchTimerText", Text("MatchTimerText", top));
            Set(presenter, "waveTimerText", Text("WaveTimerText", top));
            Set(presenter, "playerBase", playerBase);
            Set(presenter, "enemyAltar", enemyAltar);
            // Both health bars are Filled images, so a fill amount set on them takes effect.
            Set(presenter, "playerHealthFill", Fill("BaseHealthFill", top));
            Set(presenter, "playerHealthText", Text("BaseHealthText", top));
            Set(presenter, "enemyHealthFill", Fill("AltarHealthFill", top));
            Set(presenter, "enemyHealthText", Text("AltarHealthText", top));

            FollowerPanel followers = Ui("FollowerPanel", hud.transform).AddComponent<FollowerPanel>();
            Transform followerRoot = followers.transform;
            Set(followers, "minersText", Text("MinersText", followerRoot));
            Set(followers, "trainersText", Text("TrainersText", followerRoot));
            Set(followers, "availableText", Text("AvailableText", followerRoot));
            Set(followers, "buildersText", Text("BuildersText", followerRoot));
            // Each follower button calls the panel method given here as its onClick listener.
            MakeButton("AddMinerButton", followerRoot, "+", followers.AddMiner);
            MakeButton("RemoveMinerButton", followerRoot, "-", followers.RemoveMiner);
            MakeButton("AddTrainerButton", followerRoot, "+", followers.AddTrainer);
            MakeButton("RemoveTrainerButton", followerRoot, "-", followers.RemoveTrainer);

            Transform lanes = Ui("LanePanel", hud.transform).transform;
            string[] laneLabels = { "ВЕРХ", "ЦЕНТР", "НИЗ" };
            foreach (LaneId lane in new[] { LaneId.Top, LaneId.Mid, LaneId.Bottom })
            {
                // The label is picked by the lane's integer value, so the three LaneId values must
                // be 0, 1 and 2 in label order. The button gets no onClick listener of its own.
                Button button = MakeButton("Lane" + lane + "Button", lanes, laneLabels[(int)lane], null);
                LaneButton laneButton = button.gameObject.AddComponent<LaneButton>();
                Set(laneButton, "lane", lane);
                // The selected highlight is a themed child image of the lane button, handed to
                // LaneButton as a GameObject.
                Set(laneButton, "selectedVisual", Themed(Img("Lane" + lane + "Selected", button.transform), theme, UiThemeSpriteRole.ButtonSelected).gameObject);
            }

            Transform bottom = Themed(Img("BottomBar", hud.transform), theme, UiThemeSpriteRole.BottomBar).transform;
            // One info panel is created and shared by every unit card, so all cards open the same
            // panel.
            UnitInfoPanel info = MakeUnitInfoPanel(hud.transform, theme);
            foreach (GameContentCatalog.UnitContentEntry entry in content.Units)
            {
                MakeUnitCard(entry.Definition, bottom, info, theme);
            }

            MakeConstructionMenu(hud.transform, content, theme);

            Transform forge = Themed(Img("ForgePanel", hud.transform), theme, UiThemeSpriteRole.LargePanel).transform;
            foreach (string path in UpgradePaths)
            {
                UpgradeDefinition upgrade = Resources.Load<UpgradeDefinition>(path);
                // Each upgrade path must resolve to an asset; a null result makes upgrade.Id throw
                // before the card is made.
                Set(MakeCard<UpgradeButton>("Upgrade_" + upgrade.Id, forge, "Title", "Description", "Level", "Cost"), "definition", upgrade);
            }

            // The result panel is handed to the match service along with both cores and the
            // cutscene, so it can show the outcome.
            GameObject result = Themed(Img("ResultRoot", hud.transform), theme, UiThemeSpriteRole.LargePanel).gameObject;
            Set(match, "resultRoot", result);
            Set(match, "resultText", Text("ResultText", result.transform));
            Set(match, "playerBase", playerBase);
            Set(match, "enemyAltar", enemyAltar);
            Set(match, "defeatCutscene", cutscene);

            AudioSettingsPanel settings = MakeSettingsPanel(hud.transform);
            // The settings button only opens the panel built just above; the same panel is also
            // built in the menu scene.
            MakeButton("SettingsButton", hud.transform, "НАСТРОЙКИ", settings.Open);
        }

        private static Image Themed(Image image, GameUiTheme theme, UiThemeSpriteRole role)
        {
            // UiThemeImage gets the theme and role; the same Image is returned so the call can
            // wrap Img inline.
            UiThemeImage themed = image.gameObject.AddComponent<UiThemeImage>();
            Set(themed, "theme", theme);
            Set(themed, "role", role);
            return image;
        }

        private static Image Fill(string name, Transform parent)
        {
            Image fill = Img(name, parent);
            // Only a Filled image responds to fillAmount, so health bars need this type.
            fill.type = Image.Type.Filled;
            return fill;
        }

        private static CoreStructure MakeCore(string name, Team team, float x)
        {
            GameObject go = Obj(name, null, new Vector3(x, 0f, 0f));
            BoxCollider box = go.AddComponent<BoxCollider>();
            // The 6 by 4 by 6 box is raised by 2, so its bottom rests at y = 0; the renderer
            // bounds copy the box.
            box.size = new Vector3(6f, 4f, 6f);
            box.center = new Vector3(0f, 2f, 0f);
            Set(go.AddComponent<Renderer>(), "localBounds", new Bounds(box.center, box.size));
            CoreStructure core = go.AddComponent<CoreStructure>();
            Set(core, "team", team);
            return core;
        }

        /// <summary>A lane from the base to the altar, bowed outward by side (+1 top, -1 bottom), and its click area.</summary>
        private static void MakeLane(LaneId lane, float side)
        {
            // The lane root sits 14 units off centre on z: z = 14 for Top, 0 for Mid, -14 for
            // Bottom.
            GameObject go = Obj("Lane" + lane, null, new Vector3(0f, 0f, 14f * side));
            float[] xs = { -34f, -22f, 0f, 22f, 34f };
            float[] zs = { 4f, 13f, 16f, 13f, 4f };
            Transform[] points = new Transform[xs.Length];
            for (int i = 0; i < xs.Length; i++)
            {
                points[i] = Obj("Lane" + lane + "Point" + i, go.transform, Vector3.zero).transform;
                // Points are set by world position after parenting, so the root's z offset does
                // not move them. For Top the points are (-34, 4), (-22, 13), (0, 16), (22, 13),
                // (34, 4) in x and z; Bottom mirrors them, and Mid is a straight line at z = 0.
                points[i].position = new Vector3(xs[i], 0f, zs[i] * side);
            }

            LanePath path = go.AddComponent<LanePath>();
            Set(path, "laneId", lane);
            Set(path, "waypoints", points);

            // The click area is a separate root object, not a child of the lane.
            GameObject area = Obj("Lane" + lane + "ClickArea", null, new Vector3(0f, 0f, 14f * side));
            BoxCollider box = area.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // A 50 by 6 trigger, so Top's area spans x -25 to 25 and z 11 to 17, and Mid's spans z
            // -3 to 3.
            box.size = new Vector3(50f, 1f, 6f);
            Set(area.AddComponent<LaneClickArea>(), "lane", lane);
        }

        /// <summary>One side's slots near its core: a mine slot, four building slots and a tower slot per lane.</summary>
        private static void MakeSlots(string prefix, float side)
        {
            // A negative side gives the player's slots at x = -40; a positive side gives the
            // enemy's at x = 40.
            Team team = side < 0f ? Team.Player : Team.Enemy;
            float x = CoreX * side;
            // The mine slot is 7 units behind the core: x = -47 for the player, 47 for the enemy.
            MakeSlot(prefix + "MineSlot", null, SlotKind.Mine, team, new Vector3(x + 7f * side, 0f, 0f));
            for (int i = 0; i < 4; i++)
            {
                // For the player, slots 1 and 2 are at x = -36 and slots 3 and 4 at x = -44; z
                // alternates between 8 and -8.
                MakeSlot(prefix + "BuildingSlot" + (i + 1), null, SlotKind.Building, team, new Vector3(x - 4f * side + 8f * side * (i / 2), 0f, i % 2 == 0 ? 8f : -8f));
            }

            // Tower slots are 10 units toward the centre (x = -30 for the player, 30 for the
            // enemy), at z = 12, 4 and -12; the Mid one is at z = 4, not 0.
            MakeSlot(prefix + "TowerSlotTop", null, SlotKind.Tower, team, new Vector3(x - 10f * side, 0f, 12f));
            MakeSlot(prefix + "TowerSlotMid", null, SlotKind.Tower, team, new Vector3(x - 10f * side, 0f, 4f));
            MakeSlot(prefix + "TowerSlotBottom", null, SlotKind.Tower, team, new Vector3(x - 10f * side, 0f, -12f));
        }

        private static ConstructionSlot MakeSlot(string name, Transform parent, SlotKind kind, Team owner, Vector3 localPosition)
        {
            // With a null parent the given position is a world position; with a parent it is
            // relative to that parent.
            GameObject go = Obj(name, parent, localPosition);
            ConstructionSlot slot = go.AddComponent<ConstructionSlot>();
            Set(slot, "slotKind", kind);
            Set(slot, "owner", owner);
            go.AddComponent<ConstructionOpportunityIndicator>();
            go.AddComponent<ConstructionSlotWorldProgress>();
            return slot;
        }

        private static UnitInfoPanel MakeUnitInfoPanel(Transform parent, GameUiTheme theme)
        {
            UnitInfoPanel panel = Ui("UnitInfoPanel", parent).AddComponent<UnitInfoPanel>();
            Transform root = Themed(Img("UnitInfoRoot", panel.transform), theme, UiThemeSpriteRole.LargePanel).transform;
            Set(panel, "root", root.gameObject);
            Set(panel, "portrait", Img("UnitInfoPortrait", root));
            // This sets nameText, roleText, descriptionText, statsText, countersText,
            // laneAndCountText and errorText to children named UnitInfoName and so on.
            Texts(panel, "UnitInfo", root, "Name", "Role", "Description", "Stats", "Counters", "LaneAndCount", "Error");

            // The buy button has no label and no listener; its text is a separate child assigned
            // to the panel so the panel can set the caption.
            Button buy = MakeButton("UnitInfoBuyButton", root, null, null);
            Set(panel, "buyButton", buy);
            Set(panel, "buyButtonText", Text("UnitInfoBuyButtonText", buy.transform));
            MakeButton("UnitInfoCloseButton", root, "X", panel.Close);
            return panel;
        }

        private static void MakeUnitCard(UnitDefinition definition, Transform parent, UnitInfoPanel info, GameUiTheme theme)
        {
            string name = "Unit_" + definition.Id;
            // The card's texts are named after it, for example Unit_<id>Name, and fill the
            // nameText, costText, countText, upgradeBadgeText and unlockText fields.
            UnitQueueButton queue = MakeCard<UnitQueueButton>(name, parent, "Name", "Cost", "Count", "UpgradeBadge", "Unlock");
            // The theme goes onto the card button's own Image, the one MakeCard created.
            Themed(queue.GetComponent<Image>(), theme, UiThemeSpriteRole.UnitCard);
            Transform t = queue.transform;
            Set(queue, "definition", definition);
            // Both overlays are child images themed as disabled buttons; the card receives them as
            // GameObjects.
            Set(queue, "insufficientGoldVisual", Themed(Img(name + "NoGold", t), theme, UiThemeSpriteRole.ButtonDisabled).gameObject);
            Set(queue, "lockedVisual", Themed(Img(name + "Locked", t), theme, UiThemeSpriteRole.ButtonDisabled).gameObject);
            // The info button gets no listener here; the card and the shared info panel are both
            // handed to UnitQueueButton.
            Set(queue, "infoButton", MakeButton(name + "Info", t, "?", null));
            Set(queue, "infoPanel", info);
        }

        /// <summary>The build menu: a hidden root with a reason text, a close button and one option per building and tower.</summary>
        private static void MakeConstructionMenu(Transform parent, GameContentCatalog content, GameUiTheme theme)
        {
            ConstructionMenuController menu = Ui("ConstructionMenu", parent).AddComponent<ConstructionMenuController>();
            Transform root = Themed(Img("ConstructionMenuRoot", menu.transform), theme, UiThemeSpriteRole.LargePanel).transform;
            Set(menu, "menuRoot", root.gameObject);
            Set(menu, "reasonText", Text("ConstructionReason", root));
            MakeButton("ConstructionCloseButton", root, "X", menu.Close);
            foreach (GameContentCatalog.BuildingContentEntry entry in content.Buildings)
            {
                // Buildings pass the field name "building" and towers pass "tower", so one helper
                // fills the matching field on BuildOptionButton.
                MakeBuildOption(menu, root, "building", entry.Definition, entry.Definition.Id);
            }

            foreach (GameContentCatalog.TowerContentEntry entry in content.Towers)
            {
                MakeBuildOption(menu, root, "tower", entry.Definition, entry.Definition.Id);
            }
        }

        /// <summary>
        /// The definition is typed UnityEngine.Object so building and tower definitions share this
        /// path; field names which serialized field receives it.
        /// </summary>
        private static void MakeBuildOption(ConstructionMenuController menu, Transform root, string field, Object definition, string id)
        {
            // Each option is a card with an icon and Title and Cost texts, named Build_<id>, under
            // the menu root.
            BuildOptionButton option = MakeCard<BuildOptionButton>("Build_" + id, root, "Title", "Cost");
            // The option keeps a reference to the menu it belongs to.
            Set(option, "menu", menu);
            Set(option, field, definition);
        }
    }
}
