using PeldaRia.AR.Objects;
using Sydenor.Tests.PeldaRia.UI;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia.AR
{
    // In the servers' collection: the engine's frames are shared.
    [Collection(ServerCollection.Name)]
    public class SimpleRendererObjectTests : UITest
    {
        /// <summary>
        /// A model's renderers, its own and its children's, all fade to the model's visibility.
        /// </summary>
        [Fact]
        public void EveryRendererOfAModelTakesItsVisibility()
        {
            var model = new GameObject("barn");
            model.transform.parent = screen.transform;
            var roof = new GameObject("roof");
            roof.transform.parent = model.transform;
            Renderer[] renderers = { model.AddComponent<MeshRenderer>(), roof.AddComponent<MeshRenderer>() };
            foreach (Renderer renderer in renderers)
            {
                renderer.material.color = new Color(1f, 1f, 1f, 0.5f);
            }
            var arObject = model.AddComponent<SimpleRendererObject>();
            arObject.ObjectType = global::PeldaRia.AR.ARObjectType.Custom;

            // Without a front range the model is fully visible.
            arObject.UpdateVisibility(0f, 10f, 0f, false);
            FrameRunner.RunFrame();

            Assert.Equal(new[] { 1f, 1f }, System.Array.ConvertAll(renderers, r => r.material.color.a));
        }
    }
}
