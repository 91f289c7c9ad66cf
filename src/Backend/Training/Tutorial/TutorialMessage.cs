using System;

namespace Sydenor.Backend.Training.Tutorial
{
    /// <summary>
    /// One message of the tutorial ride and how long it stays shown (10 seconds unless given).
    /// </summary>
    public class TutorialMessage
    {
        public string Text { get; }

        public TimeSpan MessageDuration { get; }

        public TutorialMessage(string text)
        {
            Text = text;
            MessageDuration = TimeSpan.FromSeconds(10);
        }
    }
}
