/*
 * Extends the recommended-route card with an 80x80 challenge image, created after the base views
 * and laid out after the base layout. SetChallengeImageUrl hides the image for a null or empty URL
 * and otherwise shows it and assigns the URL.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
public class RecommendedRouteViewChallenge : RecommendedRouteViewBase
{
    private UICachedRawImageView challengeImage;
    
    protected override void Initialize()
    {
        base.Initialize();
        
        challengeImage = UIRect.Create<UICachedRawImageView>(transform, "challengeImage");
        challengeImage.Size = new Vector2(80, 80);
    }

    public void SetChallengeImageUrl(string url)
    {
        // An empty URL returns before Url is assigned, so the previous URL stays set while the
        // image is hidden.
        if (string.IsNullOrEmpty(url))
        {
            challengeImage.Active = false;
            return;
        }
        challengeImage.Active = true;
        challengeImage.Url = url;
    }

    protected override void LayoutChildren()
    {
        base.LayoutChildren();
        challengeImage.Layout(0, 0.5f, 0, 0.5f, 59, 0, 0, 0);
    }
}
}
