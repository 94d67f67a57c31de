/*
 * An empty marker attribute, allowed only on fields and parameters.
 */
using System;

namespace BossKit.Core;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
internal sealed class DevTextAttribute : Attribute
{
}
