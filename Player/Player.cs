// The start: plays the Unity player's part for the program. It sets the engine's paths, runs the
// program's [RuntimeInitializeOnLoadMethod] methods, builds what the first scene holds and runs
// frames; typed commands stand in for mouse and keyboard and for what the operating system, a web
// page or the ANT stick would do (see Execute).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using ANT_Managed_Library;
using PeldaRia.UI;
using Recombee.ApiClient;
using Sydenor.Backend;
using Sydenor.Backend.Settings;
using Sydenor.UI;
using Sydenor.UI.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace Sydenor.Host
{
    public class Player
    {
        // About 30 frames a second.
        public const float FrameSeconds = 1f / 30f;

        public Player(string dataDir)
        {
            if (dataDir != null)
            {
                Application.persistentDataPath = dataDir;
            }
            RunInitializeOnLoadMethods(false);
            PointSignInAtServers();
            LoadFirstScene();
            RunInitializeOnLoadMethods(true);
        }

        public GameObject Canvas { get; private set; }

        /// <summary>
        /// Runs one frame; with FrameRunner.FixedStep set, the engine's time moves by that step.
        /// </summary>
        public void Frame()
        {
            FrameRunner.RunFrame();
        }

        /// <summary>
        /// Runs frames for the given seconds of the engine's time.
        /// </summary>
        public void Wait(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            do
            {
                Frame();
                if (FrameRunner.FixedStep <= 0f)
                {
                    Thread.Sleep((int)(FrameSeconds * 1000));
                }
            }
            while (Time.realtimeSinceStartup < end && !Application.IsQuitting);
        }

        /// <summary>
        /// Runs one typed command and returns what it prints. It runs on the main thread between
        /// two frames, as the engine's input handling does, so what it starts comes back there.
        /// </summary>
        public string Execute(string line)
        {
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(FrameRunner.Context);
            try
            {
                return Run(line);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        private string Run(string line)
        {
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return "";
            }
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "screen":
                    return DescribeScreen();
                case "click":
                    return Click(rest) ? "" : "no button or toggle '" + rest + "'";
                case "drag":
                    string[] move = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (move.Length != 3)
                    {
                        return "drag NAME DX DY";
                    }
                    return Drag(move[0], new Vector3(float.Parse(move[1], CultureInfo.InvariantCulture), float.Parse(move[2], CultureInfo.InvariantCulture), 0f)) ? "" : "no object '" + move[0] + "'";
                case "scroll":
                    string[] wheel = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (wheel.Length != 2)
                    {
                        return "scroll NAME DY";
                    }
                    return Scroll(wheel[0], float.Parse(wheel[1], CultureInfo.InvariantCulture)) ? "" : "no object '" + wheel[0] + "'";
                case "type":
                    string[] field = rest.Split(' ', 2);
                    return Type(field[0], field.Length > 1 ? field[1] : "") ? "" : "no input '" + field[0] + "'";
                case "key":
                    KeyCode key;
                    if (!Enum.TryParse(rest, true, out key))
                    {
                        return "no key '" + rest + "'";
                    }
                    Input.PressKey(key);
                    Frame();
                    Input.ReleaseKey(key);
                    return "";
                case "wait":
                    Wait(float.Parse(rest, CultureInfo.InvariantCulture));
                    return "";
                case "trainer":
                    return SetTrainer(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                case "stick" when rest == "out" || rest == "in":
                    AntStandIn.StickPresent = rest == "in";
                    return "";
                case "link":
                    Application.OpenDeepLink(rest);
                    Frame();
                    return "";
                case "browse":
                    Browser browser = ActiveObjects(Canvas.transform).Where(Shown).Select(go => go.GetComponent<Browser>()).LastOrDefault(b => b != null && b.EnableRendering);
                    if (browser == null)
                    {
                        return "no browser shown";
                    }
                    browser.Url = rest;
                    Frame();
                    return "";
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    return "commands: screen, click NAME|TEXT, drag NAME DX DY, scroll NAME DY, type NAME TEXT, key KEYCODE, wait SECONDS, trainer WATTS [CADENCE [HEARTRATE]]|off|on, stick out|in, link URL, browse URL, quit";
            }
        }

        /// <summary>
        /// The visible UI, one active element a line: buttons, toggles and inputs with their texts,
        /// then the other texts.
        /// </summary>
        public string DescribeScreen()
        {
            var text = new StringBuilder();
            Describe(Canvas.transform, text);
            return text.ToString();
        }

        /// <summary>
        /// Clicks the topmost active, interactable element that takes clicks, found by its object
        /// name or its text, with a press and release of the pointer (see Press).
        /// </summary>
        private bool Click(string nameOrText)
        {
            FrameRunner.RunPendingStarts();
            GameObject target = Find(nameOrText, go => go.GetComponents<Component>().Any(c => c is IPointerClickHandler)
                && Shown(go) && go.GetComponents<Selectable>().All(s => s.IsInteractable()));
            if (target == null)
            {
                return false;
            }
            Press(target);
            Frame();
            return true;
        }

        /// <summary>
        /// Presses on the topmost shown object of that name, moves the pointer by the offset over
        /// a frame and releases it there.
        /// </summary>
        private bool Drag(string name, Vector3 offset)
        {
            FrameRunner.RunPendingStarts();
            GameObject target = Find(name, Shown);
            if (target == null)
            {
                return false;
            }
            var pointer = new PointerEventData(EventSystem.current);
            GameObject pressed = PointerDown(target, pointer);
            Frame();
            Input.MoveMouse(Input.mousePosition + offset);
            Frame();
            ExecuteEvents.Execute(pressed, pointer, ExecuteEvents.pointerUpHandler);
            Frame();
            return true;
        }

        /// <summary>
        /// Turns the mouse wheel over the topmost shown object of that name: the turn is the wheel's
        /// delta in the next frame, and the scroll event reaches the object or the first parent
        /// that takes it.
        /// </summary>
        private bool Scroll(string name, float delta)
        {
            FrameRunner.RunPendingStarts();
            GameObject target = Find(name, Shown);
            if (target == null)
            {
                return false;
            }
            var pointer = new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0f, delta) };
            Input.TurnWheel(pointer.scrollDelta);
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.scrollHandler);
            Frame();
            return true;
        }

        /// <summary>
        /// Types into the topmost active input found by its object name (or its holder's) or its
        /// placeholder: a click selects it and it gets the text; it stays selected, as after a
        /// person's typing, until a click elsewhere or Return ends the edit.
        /// </summary>
        private bool Type(string name, string value)
        {
            TMP_InputField input = Find(name, go => go.GetComponentInChildren<TMP_InputField>()?.enabled == true)?.GetComponentInChildren<TMP_InputField>();
            if (input == null)
            {
                return false;
            }
            Press(input.gameObject);
            input.text = value;
            Frame();
            return true;
        }

        // A press and release of the pointer on the object, as the engine's input module sends them; then the click.
        private static void Press(GameObject target)
        {
            var pointer = new PointerEventData(EventSystem.current);
            GameObject pressed = PointerDown(target, pointer);
            ExecuteEvents.Execute(pressed, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler);
        }

        // The selection leaves for what the press selects (an edited input ends its edit), then pointer down reaches the object or
        // the first parent that takes it, which is returned (else the object).
        private static GameObject PointerDown(GameObject target, PointerEventData pointer)
        {
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != EventSystem.current.currentSelectedGameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            return ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler) ?? target;
        }

        private static string SetTrainer(string[] values)
        {
            if (values.Length == 1 && (values[0] == "off" || values[0] == "on"))
            {
                AntStandIn.Trainer.InRange = values[0] == "on";
                return "";
            }
            int watts;
            if (values.Length == 0 || !int.TryParse(values[0], out watts))
            {
                return "trainer WATTS [CADENCE [HEARTRATE]]|off|on";
            }
            AntStandIn.Trainer.Power = watts;
            if (values.Length > 1)
            {
                AntStandIn.Trainer.Cadence = int.Parse(values[1]);
            }
            if (values.Length > 2)
            {
                AntStandIn.HeartRate = int.Parse(values[2]);
            }
            return "";
        }

        // The methods the engine runs before (AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad) or after the first scene loads.
        private static void RunInitializeOnLoadMethods(bool afterSceneLoad)
        {
            var methods = typeof(AppBootstrapper).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => new { Method = m, Attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(m => m.Attribute != null && (m.Attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad)
                .OrderByDescending(m => (int)m.Attribute.loadType);
            foreach (var m in methods)
            {
                m.Method.Invoke(null, null);
            }
        }

        // The sign-in, recommendation and Braze services' stand-ins are found where the ini puts the API gateway.
        private static void PointSignInAtServers()
        {
            Firebase.FirebaseApp.ServiceUrl = AppConfig.ApiGatewayUrl;
            RecombeeClient.ServiceUrl = new Uri(AppConfig.ApiGatewayUrl, "recombee/").ToString();
            Appboy.BrazeWebSdkPage.ServiceUrl = new Uri(AppConfig.ApiGatewayUrl, "braze/").ToString();
        }

        // What the first scene file holds: the canvas with its scaler, the event system, and the splash with the preloader, whose serialized fields are set before it wakes.
        private void LoadFirstScene()
        {
            Canvas = new GameObject("Canvas", typeof(RectTransform));
            Canvas.AddComponent<Canvas>();
            Canvas.AddComponent<MyCanvasScaler>();
            ((RectTransform)Canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);

            new GameObject("EventSystem").AddComponent<EventSystem>();

            GameObject splash = new GameObject("Splash", typeof(RectTransform));
            splash.transform.SetParent(Canvas.transform, false);
            splash.SetActive(false);
            UIControllerPreloader preloader = splash.AddComponent<UIControllerPreloader>();
            SetField(preloader, "gameObjectToPlaceUIController", Canvas);
            SetField(preloader, "background", AddChild<Image>(splash, "Background"));
            SetField(preloader, "logo", AddChild<Image>(splash, "Logo"));
            SetField(preloader, "text", AddChild<Text>(splash, "Text"));
            SetField(preloader, "fadeDuration", 0.3f);
            SetField(preloader, "delay", 0.3f);
            SetField(preloader, "minimumLogoDelay", 1f);
            splash.SetActive(true);
        }

        private static T AddChild<T>(GameObject parent, string name) where T : Component
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        // The last match in drawing order is the topmost one.
        private GameObject Find(string nameOrText, Func<GameObject, bool> accepts)
        {
            GameObject found = null;
            foreach (GameObject go in ActiveObjects(Canvas.transform))
            {
                if (accepts(go) && (string.Equals(go.name, nameOrText, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Label(go), nameOrText, StringComparison.OrdinalIgnoreCase)))
                {
                    found = go;
                }
            }
            return found;
        }

        private static IEnumerable<GameObject> ActiveObjects(Transform parent)
        {
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf || Hides(child.gameObject))
                {
                    continue;
                }
                yield return child.gameObject;
                foreach (GameObject go in ActiveObjects(child))
                {
                    yield return go;
                }
            }
        }

        // A disabled canvas and a view of alpha 0 hide their subtree from the eye and the pointer.
        private static bool Hides(GameObject go)
        {
            return go.GetComponent<Canvas>()?.enabled == false || go.GetComponent<UIRect>()?.Alpha <= 0f;
        }

        // An element whose graphics or controls are switched off is not shown.
        private static bool Shown(GameObject go)
        {
            return go.GetComponents<Behaviour>().Where(b => b is Graphic || b is Selectable).All(b => b.enabled);
        }

        // An element's text: its own, else the first text below it (a button's label, an input's placeholder).
        private static string Label(GameObject go)
        {
            TMP_InputField input = go.GetComponent<TMP_InputField>();
            if (input != null)
            {
                return (input.placeholder as TMP_Text)?.text;
            }
            TMP_Text tmp = go.GetComponentInChildren<TMP_Text>();
            if (tmp != null)
            {
                return tmp.text;
            }
            return go.GetComponentInChildren<Text>()?.text;
        }

        // Below an input or a button, the texts its line does not show (shown) are listed too: an input's error label, each label of a bar that is a button.
        private static void Describe(Transform parent, StringBuilder text, params string[] shown)
        {
            foreach (Transform child in parent)
            {
                GameObject go = child.gameObject;
                if (!go.activeSelf || !Shown(go) || Hides(go))
                {
                    continue;
                }
                TMP_InputField input = go.GetComponent<TMP_InputField>();
                Toggle toggle = go.GetComponent<Toggle>();
                bool clickable = go.GetComponents<Component>().Any(c => c is IPointerClickHandler);
                if (input != null)
                {
                    text.AppendLine("input  " + go.name + " = \"" + input.text + "\" (" + Label(go) + ")");
                    Describe(child, text, input.textComponent?.text, Label(go));
                    continue;
                }
                if (toggle != null)
                {
                    text.AppendLine("toggle " + go.name + (toggle.isOn ? " [on] " : " [off] ") + Label(go));
                    continue;
                }
                if (clickable && go.GetComponent<Selectable>() != null)
                {
                    string disabled = go.GetComponent<Selectable>().IsInteractable() ? "" : " (disabled)";
                    text.AppendLine("button " + go.name + " \"" + Label(go) + "\"" + disabled);
                    Describe(child, text, Label(go));
                    continue;
                }
                string own = go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text;
                if (!string.IsNullOrEmpty(own) && !shown.Contains(own))
                {
                    text.AppendLine("text   " + go.name + " \"" + own + "\"");
                }
                Describe(child, text, shown);
            }
        }
    }
}
