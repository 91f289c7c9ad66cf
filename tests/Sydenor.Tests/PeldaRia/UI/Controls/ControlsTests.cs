/*
 * Drives the custom controls through the clicks and key presses that UITest simulates. It covers
 * input fields with a navigation, a toggle bar, a dropdown, a slider and two progress bars. Each
 * test builds its controls under the shared test screen and records their events in lists. It then
 * checks the events, the selection, and the sizes and positions the layout gives.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using PeldaRia.UI.ToggleBar;
using Sydenor.UI.Common.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Sydenor.Tests.PeldaRia.UI.Controls
{
    // In the servers' collection: the engine's frames and keys are shared by every test that runs them.
    [Collection(ServerCollection.Name)]
    public class ControlsTests : UITest
    {
        [Fact]
        public void TypingRaisesValueChangedEnterRaisesEnterPressedAndPasswordKeepsItsText()
        {
            UIInputField email = UIRect.Create<UIInputField>(screen.transform, "email");
            UIInputField password = UIRect.Create<UIInputField>(screen.transform, "password");
            password.ContentType = TMP_InputField.ContentType.Password;
            // A screen's navigation sends Submit to the selected field on the same Enter.
            UINavigation navigation = screen.AddComponent<UINavigation>();
            // Email is the default entry, and both fields are registered, so Enter's Submit
            // reaches whichever one is selected.
            navigation.Default = navigation.Add(email.InputFieldComponent);
            navigation.Add(password.InputFieldComponent);
            List<string> typed = new List<string>();
            List<string> entered = new List<string>();
            email.OnValueChanged.AddListener(typed.Add);
            // The record is made before the next listener moves the selection, so it sees email
            // still focused.
            email.OnEnterPressed.AddListener(focused => entered.Add("email " + focused));
            password.OnEnterPressed.AddListener(focused => entered.Add("password " + focused));
            email.OnEnterPressed.AddListener(focused => eventSystem.SetSelectedGameObject(password.gameObject));

            eventSystem.SetSelectedGameObject(email.gameObject);
            Assert.True(email.IsFocused);
            // Setting the text from code raises OnValueChanged, so typed gets exactly one entry;
            // the password's text is not recorded.
            email.InputFieldComponent.text = "anna.novak@example.com";
            Press(KeyCode.Return);
            password.InputFieldComponent.text = "Anna-rides-1";
            // KeypadEnter counts as Enter just as Return does.
            Press(KeyCode.KeypadEnter);

            Assert.Equal(new[] { "anna.novak@example.com" }, typed);
            Assert.Equal(new[] { "email True", "password True" }, entered);
            // After Enter the password field is no longer being edited, but it keeps its text.
            Assert.False(password.IsFocused);
            Assert.Equal("Anna-rides-1", password.Text);
            // Enter on the field still selected after its edit ended reports it was not being edited.
            Press(KeyCode.Return);
            Assert.Equal("password False", entered[2]);
        }

        [Fact]
        public void ToggleBarAndDropdownSelectOnClickReportEachChangeOnceAndDropdownCloses()
        {
            UIToggleBar bar = UIRect.Create<UIToggleBar>(screen.transform, "bar");
            List<int> barChanges = new List<int>();
            bar.OnValueChanged.AddListener(barChanges.Add);
            bar.AddTextItems(new[] { "Cycling", "Running" });
            bar.Inset = 10f;
            bar.Height = 32f;
            bar.SetPreferredWidth();
            // -1 means no item is selected yet.
            Assert.Equal(-1, bar.SelectedIndex);
            Click(bar.GetItem(1).gameObject);
            // A second click on the selected item reports nothing. Submit on the bar then selects
            // item 0, so the changes are 1, then 0.
            Click(bar.GetItem(1).gameObject);
            ExecuteEvents.Execute(bar.gameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
            Assert.Equal(new[] { 1, 0 }, barChanges);
            // Each item is its label's trimmed width plus Inset 10 on both sides, and there are
            // two items, so the bar is twice that and item 1 starts halfway.
            Assert.Equal(2f * (((UIToggleBarTextItem)bar.GetItem(1)).Label.GetTrimmedSize().x + 20f), bar.Width, 3);
            Assert.Equal(bar.Width / 2f, bar.GetItem(1).Left, 3);

            UIDropdown dropdown = UIRect.Create<UIDropdown>(screen.transform, "dropdown");
            dropdown.Size = new Vector2(100f, 30f);
            // MaxHeight 50 caps the opened list at 100 x 50, as the parent of the items shows.
            dropdown.MaxHeight = 50f;
            List<int> dropdownChanges = new List<int>();
            dropdown.OnValueChanged.AddListener(dropdownChanges.Add);
            dropdown.SetItems(new[] { "English", "Deutsch", "Čeština" });
            Click(dropdown.gameObject);
            Assert.True(dropdown.IsOpen);
            UIDropdownItem[] items = dropdown.GetComponentsInChildren<UIDropdownItem>(true);
            Assert.Equal(new Vector2(100f, 50f), ((RectTransform)items[0].transform.parent).rect.size);
            Click(items[2].gameObject);
            Assert.False(dropdown.IsOpen);
            Assert.Equal("Čeština", dropdown.Label.Text);
            // Replacing the items clears the selection to -1 and empties the label without another
            // change event, so the changes stay [2].
            dropdown.SetItems(new[] { "A" });
            Assert.Equal(new[] { 2 }, dropdownChanges);
            Assert.Equal(-1, dropdown.SelectedIndex);
            Assert.Equal(string.Empty, dropdown.Label.Text);
        }

        [Fact]
        public void SliderAndProgressBarsPlaceHandleAndFillByValue()
        {
            UISlider slider = UIRect.Create<UISlider>(screen.transform, "slider");
            slider.Size = new Vector2(120f, 20f);
            // The slide area starts half the 20 height in (10) and spans 120 − 20 = 100. So 0.25
            // puts the handle centre at 10 + 25 = 35, and the fill reaches the same 35.
            slider.Value = 0.25f;
            slider.LayoutChildrenIfNeeded();
            Assert.Equal(new Vector2(10f + 0.25f * 100f, 10f), slider.Handle.Center + slider.HandleSlideArea.Position);
            Assert.Equal(new Vector2(35f, 10f), slider.Fill.Size);
            Assert.Equal(10f, slider.BackgroundThickness);
            // Vertical with length 240 and handle 40, a value of 1 puts the handle centre 20 from
            // the top. The fill is 240 − 20 = 220 tall and starts 20 down.
            slider.Direction = Slider.Direction.BottomToTop;
            slider.HandleSize = 40f;
            slider.Length = 240f;
            slider.Value = 1f;
            slider.LayoutChildrenIfNeeded();
            Assert.Equal(20f, slider.Handle.CenterY + slider.HandleSlideArea.Top);
            Assert.Equal(new Vector2(20f, 220f), slider.Fill.Size);
            Assert.Equal(20f, slider.Fill.Top);

            UIProgressBar bar = UIRect.Create<UIProgressBar>(screen.transform, "bar");
            bar.Size = new Vector2(200f, 8f);
            // A value above 1 fills no more than the whole bar: 200 x 8.
            bar.Value = 1.5f;
            FrameRunner.RunFrame();
            Assert.Equal(new Vector2(200f, 8f), bar.FillView.Size);
            UIRadialProgressBar ring = UIRect.Create<UIRadialProgressBar>(screen.transform, "ring");
            // The radial bar sets the fill amount of its filled Image child, named fill, with no
            // frame needed.
            ring.Value = 0.4f;
            Image fill = ring.transform.Find("fill").GetComponent<Image>();
            Assert.Equal(0.4f, fill.fillAmount);
            Assert.Equal(Image.Type.Filled, fill.type);
        }
    }
}
