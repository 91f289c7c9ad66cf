// Stand-in for the Unity port of Caliburn.Micro's bootstrapper: builds the SimpleContainer that IoC reads, runs the
// configurers' Configure and then their Start, and their Quitting when the application quits.
using System.Collections.Generic;
using UnityEngine;

namespace Caliburn.Micro
{
    public abstract class UnityBootstrapperBase
    {
        private readonly List<ContainerConfigurerBase> configurers = new List<ContainerConfigurerBase>();

        protected SimpleContainer Container { get; private set; }

        /// <summary>
        /// Points IoC at a new container, configures it and starts the configurers.
        /// </summary>
        public void Initialize()
        {
            var container = new SimpleContainer();
            Container = container;
            IoC.GetInstance = (service, key) => container.GetInstance(service, key);

            Configure(container);

            foreach (var configurer in configurers)
            {
                configurer.Start(container);
            }

            Application.quitting += OnApplicationQuitting;
        }

        /// <summary>
        /// Configures the container with every configurer, in the order they were added; an
        /// override adds its configurers and registrations before calling this.
        /// </summary>
        public virtual void Configure(SimpleContainer container)
        {
            foreach (var configurer in configurers)
            {
                configurer.Configure(container);
            }
        }

        /// <summary>
        /// The configurers quit in the reverse order, so the ones added first, which the later ones
        /// build on, are disposed last.
        /// </summary>
        public virtual void Quitting(SimpleContainer container)
        {
            for (int i = configurers.Count - 1; i >= 0; i--)
            {
                configurers[i].Quitting(container);
            }
        }

        protected void AddConfigurer(ContainerConfigurerBase configurer)
        {
            configurers.Add(configurer);
        }

        private void OnApplicationQuitting()
        {
            Application.quitting -= OnApplicationQuitting;
            Quitting(Container);
        }
    }
}
