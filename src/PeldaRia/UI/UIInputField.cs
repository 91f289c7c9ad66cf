using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace PeldaRia.UI
{
    /// <summary>
    /// An editable text field: a TMP_InputField on the view's own object (so selecting the object in
    /// the event system starts the edit), showing its text in Label and PlaceholderText in
    /// Placeholder while empty, both inside Insets. Text is the field's own text, also for password
    /// fields, whose Label shows asterisks. Enter (Return or keypad Enter) while the field is being
    /// edited or is selected raises OnEnterPressed (late in the frame) with whether it was being
    /// edited; an edited single-line field submits and ends its edit, a MultiLineNewline field takes
    /// a new line instead.
    /// </summary>
    public class UIInputField : UIView, ISelectHandler, IDeselectHandler
    {
        private Insets insets = new Insets(10f, 0f, 10f, 0f);

        // The frame in which the field last sent its text (an edit ended by submit).
        private int submittedFrame = -1;

        // Enter of this frame, reported in LateUpdate: null when none; else whether it was edited.
        private bool? enterPressed;

        public TMP_InputField InputFieldComponent { get; private set; }

        public UILabel Label { get; private set; }

        public UILabel Placeholder { get; private set; }

        public TMP_InputField.OnChangeEvent OnValueChanged => InputFieldComponent.onValueChanged;

        /// <summary>
        /// Raised on Enter; true when the field was being edited.
        /// </summary>
        public UnityEvent<bool> OnEnterPressed { get; } = new UnityEvent<bool>();

        public UnityEvent<UIInputField> OnSelected { get; } = new UnityEvent<UIInputField>();

        public UnityEvent<UIInputField> OnDeselected { get; } = new UnityEvent<UIInputField>();

        public string Text
        {
            get => InputFieldComponent.text;
            set => InputFieldComponent.text = value;
        }

        public string PlaceholderText
        {
            get => Placeholder.Text;
            set => Placeholder.Text = value;
        }

        public TMP_InputField.ContentType ContentType
        {
            get => InputFieldComponent.contentType;
            set => InputFieldComponent.contentType = value;
        }

        /// <summary>
        /// The on-screen keyboard a touch device would show; kept (this player has none).
        /// </summary>
        public TouchScreenKeyboardType KeyboardType { get; set; }

        public Insets Insets
        {
            get => insets;
            set
            {
                insets = value;
                NeedsLayoutChildren = true;
            }
        }

        public bool IsFocused => InputFieldComponent.isFocused;

        public void ActivateInputField()
        {
            InputFieldComponent.ActivateInputField();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke(this);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            OnDeselected.Invoke(this);
        }

        protected override void Awake()
        {
            base.Awake();
            Background();
            InputFieldComponent = gameObject.AddComponent<TMP_InputField>();
            InputFieldComponent.onSubmit.AddListener(_ =>
            {
                if (InputFieldComponent.isFocused)
                {
                    submittedFrame = Time.frameCount;
                }
            });
        }

        protected override void Initialize()
        {
            base.Initialize();
            Placeholder = Create<UILabel>(transform, "placeholder");
            Placeholder.RaycastTarget = false;
            Placeholder.Alignment = TextAnchor.MiddleLeft;
            Placeholder.Color = Color.gray;
            Label = Create<UILabel>(transform, "text");
            Label.RaycastTarget = false;
            Label.Alignment = TextAnchor.MiddleLeft;
            InputFieldComponent.textComponent = Label.TextComponent;
            InputFieldComponent.placeholder = Placeholder.TextComponent;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Vector2 size = new Vector2(Mathf.Max(0f, Width - insets.leftRight), Mathf.Max(0f, Height - insets.topBottom));
            Label.Size = size;
            Label.Position = new Vector2(insets.left, insets.top);
            Placeholder.Size = size;
            Placeholder.Position = Label.Position;
        }

        protected override void Update()
        {
            base.Update();
            if (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                return;
            }
            // The event system's Submit may have ended the edit earlier in this frame.
            bool focused = (InputFieldComponent.isFocused || submittedFrame == Time.frameCount) && InputFieldComponent.IsActive();
            bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            if (!focused && !selected)
            {
                return;
            }
            if (InputFieldComponent.isFocused && InputFieldComponent.lineType == TMP_InputField.LineType.MultiLineNewline)
            {
                Text += "\n";
                return;
            }
            if (InputFieldComponent.isFocused)
            {
                InputFieldComponent.OnSubmit(new BaseEventData(EventSystem.current));
            }
            enterPressed = focused;
        }

        // Listeners run after every Update of the frame, so a selection they make is not handed the
        // same Enter by the event system's Submit.
        protected override void LateUpdate()
        {
            if (enterPressed.HasValue)
            {
                bool focused = enterPressed.Value;
                enterPressed = null;
                OnEnterPressed.Invoke(focused);
            }
            base.LateUpdate();
        }
    }
}
