using System;
using System.Globalization;
using System.Reflection;
using TMPro;
using TorvoRa.NewGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The two scenes, built in code from the game's own components the way Unity's scene loader
    /// would: objects with unique names, serialized fields set by reflection before Awake.
    /// </summary>
    public static partial class Scenes
    {
        public const string MenuScene = "MainMenu";
        public const string GameScene = "Map-Game";

        /// <summary>The buttons' hover sound (the audio library has none): a soft placeholder clip, as the inspector would assign.</summary>
        private static readonly object HoverCue = MakeCue(new AudioClip { name = "ui_hover" }, 0.5f);

        /// <summary>Registers both scenes (the engine runs the [RuntimeInitializeOnLoadMethod] statics itself).</summary>
        public static void RegisterAll()
        {
            // Stable output: numbers in the game's texts ("N0", "0.#") format the same on every machine.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            EngineHost.RegisterScene(MenuScene, BuildMenu);
            EngineHost.RegisterScene(GameScene, BuildGame);
        }

        /// <summary>Sets a serialized (public or private) instance field, searching base classes too.</summary>
        public static void Set(object component, string field, object value)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(component, value);
                    return;
                }
            }

            throw new MissingFieldException(component.GetType().Name, field);
        }

        private static object MakeCue(AudioClip clip, float volume)
        {
            object cue = new AudioCue();
            Set(cue, "clips", new[] { clip });
            Set(cue, "volume", volume);
            return cue;
        }

        private static void BuildMenu()
        {
            MakeCamera(new Vector3(0f, 1f, -10f), Quaternion.identity);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject menu = new GameObject("MenuController");
            GameAudioService audio = menu.AddComponent<GameAudioService>();
            MainMenuController controller = menu.AddComponent<MainMenuController>();

            Transform canvas = MakeCanvas("MenuCanvas").transform;
            Set(controller, "settingsPanel", MakeSettingsPanel(canvas));
            Set(controller, "audioService", audio);
            Set(controller, "audioLibrary", Resources.Load<GameAudioLibrary>("GameAudioLibrary"));
            Set(controller, "difficultyText", Text("DifficultyText", canvas));
            MakeButton("StartButton", canvas, "ИГРАТЬ", controller.StartGame);
            MakeButton("SettingsButton", canvas, "НАСТРОЙКИ", controller.OpenSettings);
            MakeButton("DifficultyButton", canvas, "СЛОЖНОСТЬ", controller.ToggleDifficulty);
            MakeButton("EasyButton", canvas, "ЛЕГКО", controller.SetEasyDifficulty);
            MakeButton("HardButton", canvas, "СЛОЖНО", controller.SetHardDifficulty);
            MakeButton("QuitButton", canvas, "ВЫХОД", controller.QuitGame);
        }

        /// <summary>Audio settings: a hidden root with three sliders, their percent texts and a close button.</summary>
        private static AudioSettingsPanel MakeSettingsPanel(Transform parent)
        {
            GameObject go = Ui("SettingsPanel", parent);
            AudioSettingsPanel panel = go.AddComponent<AudioSettingsPanel>();
            Transform root = Ui("SettingsRoot", go.transform).transform;
            Set(panel, "root", root.gameObject);
            string[] labels = { "ОБЩАЯ ГРОМКОСТЬ", "МУЗЫКА", "ЭФФЕКТЫ" };
            string[] kinds = { "Master", "Music", "Sfx" };
            for (int i = 0; i < kinds.Length; i++)
            {
                Text(kinds[i] + "Label", root, labels[i]);
                Set(panel, kinds[i].ToLowerInvariant() + "Slider", Ui(kinds[i] + "Slider", root).AddComponent<Slider>());
                Set(panel, kinds[i].ToLowerInvariant() + "ValueText", Text(kinds[i] + "Value", root));
            }

            MakeButton("CloseSettingsButton", root, "ЗАКРЫТЬ", panel.Close);
            return panel;
        }

        private static Camera MakeCamera(Vector3 position, Quaternion rotation)
        {
            GameObject go = new GameObject("Main Camera");
            go.transform.position = position;
            go.transform.rotation = rotation;
            return go.AddComponent<Camera>();
        }

        private static GameObject MakeCanvas(string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>();
            go.AddComponent<CanvasScaler>();
            return go;
        }

        private static GameObject Obj(string name, Transform parent, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        private static GameObject Ui(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        private static TMP_Text Text(string name, Transform parent, string text = "")
        {
            TMP_Text label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        private static Image Img(string name, Transform parent, Sprite sprite = null)
        {
            Image image = Ui(name, parent).AddComponent<Image>();
            image.sprite = sprite;
            return image;
        }

        /// <summary>Sets each "&lt;part&gt;Text" field (part lower-cased first) to a text named prefix + part.</summary>
        private static void Texts(Component owner, string prefix, Transform parent, params string[] parts)
        {
            foreach (string part in parts)
            {
                Set(owner, char.ToLowerInvariant(part[0]) + part.Substring(1) + "Text", Text(prefix + part, parent));
            }
        }

        /// <summary>A button carrying a T with its "icon" image and the given texts, all named after the button.</summary>
        private static T MakeCard<T>(string name, Transform parent, params string[] texts) where T : Component
        {
            T card = MakeButton(name, parent, null, null).gameObject.AddComponent<T>();
            Set(card, "icon", Img(name + "Icon", card.transform));
            Texts(card, name, card.transform, texts);
            return card;
        }

        /// <summary>A Button with its Image, UiButtonFeedback, a "&lt;name&gt;Label" text and an inspector-style onClick listener.</summary>
        private static Button MakeButton(string name, Transform parent, string label, UnityAction onClick)
        {
            Image image = Img(name, parent);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            Set(image.gameObject.AddComponent<UiButtonFeedback>(), "hoverAudio", HoverCue);
            if (label != null) Text(name + "Label", image.transform, label);
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }
    }
}
