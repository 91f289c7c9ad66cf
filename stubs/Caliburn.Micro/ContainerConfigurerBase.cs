// Stand-in for the Unity port of Caliburn.Micro's container configurer: one part of the app that registers its
// services in the bootstrapper's container, starts them and disposes them when the application quits.
namespace Caliburn.Micro
{
    public abstract class ContainerConfigurerBase
    {
        public abstract void Configure(SimpleContainer container);

        /// <summary>
        /// Runs after every configurer has configured the container.
        /// </summary>
        public virtual void Start(SimpleContainer container)
        {
        }

        public virtual void Quitting(SimpleContainer container)
        {
        }
    }
}
