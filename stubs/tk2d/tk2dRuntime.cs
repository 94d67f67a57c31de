/*
 * Stand-in for the 2D Toolkit sprite kit: its runtime namespace, which Bone Homerun imports.
 */
namespace tk2dRuntime
{
    /// <summary>The sprite kit's build hook for sprite collections; nothing here calls it.</summary>
    public interface ISpriteCollectionForceBuild
    {
    }
}
