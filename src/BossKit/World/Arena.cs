/*
 * Holds the measured arena. BattleRoom.TakeOver fills it in on the Battle Scene's object before
 * calling Spawn, and Spawn, the Staged and Started callbacks, and BattleRoom's gate and trigger
 * code read it afterwards. Positions are world x and y, and NaN marks a value not found. Along
 * measures from the entry side: with walls at 10 and 30, Along(0.25) is 15 from the left and 25
 * from the right, and fractions outside 0..1 are clamped.
 */
using System;
using UnityEngine;

namespace BossKit.World
{
    /// <summary>
    /// What a mod finds on its Battle Scene once the game has built it: the
    /// room, the wave, and the bounds of the arena, with the floor under it.
    /// </summary>
    internal sealed class Arena : MonoBehaviour
    {
        // Half the width a screen shows.
        public const float HalfScreen = 14.6f;

        // How far inside the walls the fighters may walk.
        public const float GateHalf = 0.7f;

        /// <summary>
        /// Battle is the Battle Scene; Wave is the wave made for the fighter, whose HealthManager
        /// is a direct child of it.
        /// </summary>
        public BattleScene Battle;
        public Transform Wave;
        /// <summary>
        /// Left and Right are the walls' x positions, and Floor the height found under their
        /// midpoint.
        /// </summary>
        public float Left, Right, Floor;
        public float InnerLeft, InnerRight;
        public Action<string> StartNow;

        public float Roof = float.NaN;
        /// <summary>
        /// CameraMinX and CameraMaxX stay NaN when no lock area allowed panning.
        /// </summary>
        public float CameraMinX = float.NaN;
        public float CameraMaxX = float.NaN;

        /// <summary>
        /// Whether the player walked in from the right.
        /// </summary>
        public bool FromRight;

        /// <summary>
        /// Where the fighter stands, inside the walls.
        /// </summary>
        public float PlaceX;

        /// <summary>
        /// The height the gates are closed at, for asking the floor.
        /// </summary>
        public float GateY;

        /// <summary>
        /// Whether the floor under the fighter has been noted, once the gates
        /// are shut.
        /// </summary>
        public bool FloorNoted;

        /// <summary>
        /// Whether the battle has started.
        /// </summary>
        public bool Started;

        /// <summary>
        /// The floor under where the fighter stands; NaN if none was found.
        /// </summary>
        public float PlaceFloor = float.NaN;

        /// <summary>
        /// For walls at 10 and 30 this is 20; TakeOver compares his position with it when the
        /// door's name does not tell his side.
        /// </summary>
        public float Centre => (Left + Right) / 2f;

        /// <summary>
        /// Where on the arena a fraction of its width lies, from the door he
        /// comes in at.
        /// </summary>
        public float Along(float fraction) =>
            FromRight ? Right - (Right - Left) * Mathf.Clamp01(fraction)
                      : Left + (Right - Left) * Mathf.Clamp01(fraction);
    }
}
