/*
 * Stand-in for the game's own types: EnemyDeathEffects — what an enemy leaves on dying: a corpse,
 * announced through CorpseEmitted, and the camera shake the death calls for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>An enemy's death effects.</summary>
public class EnemyDeathEffects : MonoBehaviour
{
    /// <summary>Raised with each corpse the death leaves.</summary>
    [field: NonSerialized]
    public event Action<GameObject> CorpseEmitted;
    private DeathShake deathCameraShake;

    /// <summary>The camera shake of a death: its profile and whether it freezes the moment.</summary>
    [Serializable]
    private class DeathShake
    {
        public CameraShakeProfile profile;
        public bool doFreeze;
    }

    /// <summary>
    /// Leaves a corpse, "(name) Corpse" with a CorpseRegular, where the enemy stands, and raises
    /// CorpseEmitted with it. HealthManager calls this when the enemy dies.
    /// </summary>
    internal void EmitCorpse()
    {
        var corpse = new GameObject(gameObject.name + " Corpse");
        corpse.transform.position = transform.position;
        corpse.AddComponent<CorpseRegular>();
        CorpseEmitted?.Invoke(corpse);
    }
}
