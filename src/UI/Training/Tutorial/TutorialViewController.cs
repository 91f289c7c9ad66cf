/*
 * Steps through nine localized tutorial messages on the training clock. Each message is shown for
 * its own duration and hidden, and the next follows ten seconds later. Initialize stores the
 * training and starts polling CheckUpdate every half second. The two timestamps form a small state
 * machine in which double.MaxValue means not scheduled. OnDestroy stops the polling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Tutorial;
using PeldaRia.UI.Controller;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Training.Tutorial
{
    public class TutorialViewController : ViewController
    {
        private static readonly TimeSpan MessageInterval = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(0.5d);
        
        /// <summary>
        /// Static, so the texts are looked up once, when the type initializes.
        /// </summary>
        private static readonly List<TutorialMessage> TutorialMessages = new()
        {
            new TutorialMessage(I18n.Training.Get("tutorialMessage1")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage2")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage3")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage4")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage5")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage6")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage7")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage8")),
            new TutorialMessage(I18n.Training.Get("tutorialMessage9"))
        };

        private RouteTraining training;

        private int currentMessageIndex;
        private double hideMessageAt = double.MaxValue;
        /// <summary>
        /// Starting at MinValue makes the first poll show the first message at once.
        /// </summary>
        private double showNextMessageAt = double.MinValue;

        private TutorialViewBase view;

        public Action<int> MessageShown { get; set; }

        protected override void Awake()
        {
            base.Awake();
            
            view = this.GetComponent<TutorialViewBase>();
        }
        
        /// <summary>
        /// Hide is checked before show and returns early, so a single tick never does both. Polling
        /// is cancelled once the index has moved past the last message.
        /// </summary>
        private void CheckUpdate()
        {
            // end of tutorial - no more messages
            if (currentMessageIndex == TutorialMessages.Count)
            {
                CancelInvoke();
            }

            // waiting for hide
            if (hideMessageAt < Double.MaxValue && training.Time > hideMessageAt)
            {
                HideMessage();
                return;
            }

            // waiting for show
            if (showNextMessageAt < Double.MaxValue && training.Time > showNextMessageAt)
            {
                ShowMessage();
            }
        }

        /// <summary>
        /// Must be called to start polling, since CheckUpdate reads training.Time.
        /// </summary>
        public void Initialize(RouteTraining training)
        {
            this.training = training;
            InvokeRepeating(nameof(CheckUpdate), 0f, (float)UpdateInterval.TotalSeconds);
        }

        private void ShowMessage()
        {
            // local
            var message = TutorialMessages[currentMessageIndex];
            
            // view
            view.ShowMessage(message.Text);
            
            // next hide
            hideMessageAt = training.Time + message.MessageDuration.TotalSeconds;
            
            // lock show
            showNextMessageAt = double.MaxValue;
            
            // Listeners receive the zero-based index of the message just shown.
            MessageShown?.Invoke(currentMessageIndex);
        }

        /// <summary>
        /// Hiding advances the index and schedules the next show: a message hidden at 40 s lets the
        /// next appear on the first poll after 50 s.
        /// </summary>
        private void HideMessage()
        {
            // view
            view.HideMessage();
            
            // increment index
            currentMessageIndex++;
            
            // next show
            showNextMessageAt = training.Time + MessageInterval.TotalSeconds;
            
            // lock hide
            hideMessageAt = double.MaxValue;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            CancelInvoke();
        }
    }
}
