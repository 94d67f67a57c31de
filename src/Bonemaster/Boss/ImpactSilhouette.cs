/*
 * Keeps a twin sprite renderer in step with its source each frame, while whoever adds it sets its
 * material and sorting; the colour is forced to white, passing on only the source's alpha.
 */
using UnityEngine;

namespace Bonemaster.Boss;

/// <summary>
/// A silhouette of a bone sprite: each frame it copies the source's sprite, flips, draw mode,
/// size, alpha and visibility, and hides itself once the source is gone.
/// </summary>
internal sealed class ImpactSilhouette : MonoBehaviour
{
    public SpriteRenderer Source;

    private SpriteRenderer me;

    private void Awake()
    {
        me = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// LateUpdate runs after the frame's animation, so the copied sprite is current.
    /// </summary>
    private void LateUpdate()
    {
        if (Source == null)
        {
            me.enabled = false; // The destroyed source's parent dies soon after anyway.
            return;
        }
        me.sprite = Source.sprite;
        me.flipX = Source.flipX;
        me.flipY = Source.flipY;
        me.drawMode = Source.drawMode;
        if (Source.drawMode != SpriteDrawMode.Simple)
        {
            // Size matters only for sliced or tiled drawing.
            me.size = Source.size;
        }
        me.color = new Color(1f, 1f, 1f, Source.color.a);
        me.enabled = Source.enabled;
    }
}
