// Stand-in for TextMesh Pro's TMP_InputField: an editable text; a change of text raises onValueChanged, a submit raises onSubmit, and the end of an edit raises onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType
        {
            Standard = 0,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Password = 7,
            Pin = 8
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineNewline = 2
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string current = "";

        private ContentType content = ContentType.Standard;

        private TMP_Text shownText;

        private Graphic placeholderGraphic;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public LineType lineType { get; set; } = LineType.SingleLine;

        public bool readOnly { get; set; }

        public bool isFocused { get; private set; }

        public string text
        {
            get => current;
            // Any string is stored as given in this stub, whereas TextMesh Pro drops the
            // characters that the content type's validation rejects, such as letters in an
            // IntegerNumber field.
            set
            {
                if (current == (value ?? ""))
                {
                    return;
                }
                current = value ?? "";
                UpdateLabel();
                onValueChanged.Invoke(current);
            }
        }

        public ContentType contentType
        {
            get => content;
            set
            {
                // In this stub the content type only decides whether the label is masked, whereas
                // TextMesh Pro's setter also sets the line type, keyboard type and character
                // validation.
                content = value;
                UpdateLabel();
            }
        }

        public TMP_Text textComponent
        {
            get => shownText;
            set
            {
                shownText = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get => placeholderGraphic;
            set
            {
                placeholderGraphic = value;
                UpdateLabel();
            }
        }

        // Starts the edit; as the engine's field does, it becomes the event system's selected object.
        public void ActivateInputField()
        {
            isFocused = true;
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        // Leaving the field ends the edit.
        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(current);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        // The submit key sends the text and ends the edit.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            onSubmit.Invoke(current);
            DeactivateInputField();
        }

        // The text component shows the text (hidden behind asterisks for passwords and PINs); the placeholder shows while it is empty.
        private void UpdateLabel()
        {
            if (shownText != null)
            {
                bool hidden = content == ContentType.Password || content == ContentType.Pin;
                shownText.text = hidden ? new string('*', current.Length) : current;
            }
            if (placeholderGraphic != null)
            {
                placeholderGraphic.enabled = current.Length == 0;
            }
        }
    }
}
