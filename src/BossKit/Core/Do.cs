/*
 * A single PlayMaker action that calls whichever delegates are set when its state is entered, on
 * each update, on each fixed update and when the state is left. Without Update or FixedUpdate it
 * finishes right after Enter, letting the state move on.
 */
using System;
using HutongGames.PlayMaker;

namespace BossKit.Core;

/// <summary>
/// Runs delegates at fixed points of a state: one reusable delegate action instead of an action subclass per hook.
/// </summary>
internal sealed class Do : FsmStateAction
{
    [DevText]
    public string What = "";

    public Action Enter { get; set; }
    public Action Exit { get; set; }
    public Action Update { get; set; }
    public Action FixedUpdate { get; set; }

    public override void Reset() { What = ""; Enter = Exit = Update = FixedUpdate = null; }

    public override void OnEnter()
    {
        // OnFixedUpdate is only called while this flag is set, so it is turned on before Enter
        // runs.
        if (FixedUpdate != null) Fsm.HandleFixedUpdate = true;
        Enter?.Invoke();

        if (Update == null && FixedUpdate == null)
            Finish();
    }

    public override void OnUpdate() => Update?.Invoke();
    public override void OnFixedUpdate() => FixedUpdate?.Invoke();
    public override void OnExit() => Exit?.Invoke();
}
