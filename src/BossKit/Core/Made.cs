/*
 * A component with no fields; it holds no state.
 */
using UnityEngine;

namespace BossKit.Core;

public sealed class Made : MonoBehaviour
{
}
