/*
 * A component with no fields and an empty constructor; it holds no state.
 */
using UnityEngine;

namespace BossKit.Core;

public sealed class Made : MonoBehaviour
{
    public Made()
    {
    }
}
