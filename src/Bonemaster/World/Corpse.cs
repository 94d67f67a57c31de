/*
 * Each time Karmelita's room loads and she has been beaten, a seated, withered copy of his drawing
 * is placed beside her remains. A copy of her memory entry is placed there as well, moved to his
 * spot. Init sets the song inscription and subscribes the load handler. That handler resets
 * ByCorpse and starts Lay, which waits a frame and then builds the body, the entry and a message.
 * A watcher on the copied thread sets ByCorpse once that thread's machine starts entering the
 * memory, so ByCorpse tells whether the memory being entered was opened from his corpse.
 */
namespace Bonemaster.World;

using UnityEngine;
using UnityEngine.SceneManagement;
using BossKit.Core;
using BossKit.World;
using Object = UnityEngine.Object;
using Brain = Bonemaster.Boss.Brain;

/// <summary>
/// After Karmelita is beaten his corpse lies in her room, beside her remains. Playing the Elegy beside him enters his
/// version of her memory; her own memory is untouched.
/// </summary>
internal sealed class Corpse
{
    internal const string RealRoom = "Ant_Queen";
    const string Here = "Memory Group/here";
    const string Thread = "thread_memory";
    const string SongCell = "THREAD_MEMORY_BONEMASTER";
    const string Line = "A hunter is easy prey";

    /// <summary>
    /// This is true only after the copied thread's machine has reached its entering state during
    /// the current visit to her room.
    /// </summary>
    public bool ByCorpse { get; private set; }

    const string Appear = "Deep_Memory_appear";
    const string Zone = "Deep memory zone effect";
    const string AppearClip = "Deep_Memory_Appear_Clover";
    const string Beaten = "defeatedAntQueen";
    const string Elegy = "hasNeedolinMemoryPowerup";
    const string ThreadFsm = "FSM";
    const string Entering = "Deep Memory Enter";

    // Beside her; his drawing's lowest edge sits a little below the floor.
    const float LieX = 35f, Floor = 20f, LieZ = 0.02f, SeatSink = 0.05f;
    const string Seated = "BH_rest_front000", Look = "withered";
    const int Margin = 2;

    // The Song inscription.
    public void Init()
    {
        // This registers the inscription line under SongCell in the Song sheet; the copied
        // thread's machine is later pointed at the same cell.
        Words.Set("Song", SongCell, Line);
        SceneManager.sceneLoaded += (scene, _) =>
        {
            if (scene.name != RealRoom)
            {
                return;
            }
            // The flag is cleared before anything else, so a value from an earlier visit never
            // carries into this one, even when Lay stops early.
            ByCorpse = false;
            Runner.Run(Lay(scene));
        };
    }

    System.Collections.IEnumerator Lay(Scene scene)
    {
        // Everything below runs one frame after the load event. The room is checked again because
        // it can be unloaded in that frame.
        yield return null;
        if (!Settings.Enabled.Value || !scene.isLoaded || PlayerData.instance == null || !PlayerData.instance.GetBool(Beaten))
        {
            yield break;
        }
        // The body, entry and message are laid independently: a missing drawing skips only the
        // body, and a missing memory group skips only the entry.
        Body(scene);
        var here = Find(scene, Here);
        if (here != null)
        {
            Entry(scene, here);
        }
        Message.Lay(scene, LieX, Floor);
    }

    // His corpse's body, seated, carrying the withered repaint.
    static GameObject? Body(Scene scene)
    {
        var boss = Shelf.Get("Bone Hunter");
        var sprite = boss == null ? null : boss.GetComponent<tk2dSprite>();
        var collection = sprite?.Collection;
        // GetSpriteIdByName gives -1 when the drawing is absent, so a missing boss, collection or
        // drawing logs a warning and yields no corpse.
        var spriteId = collection == null ? -1 : collection.GetSpriteIdByName(Seated);
        if (boss == null || collection == null || spriteId < 0)
        {
            BonemasterPlugin.Log.LogWarning("corpse: his body or its " + Seated + " drawing is not to hand; no corpse");
            return null;
        }
        var body = new GameObject("Bonemaster Corpse");
        // The body is moved into the loaded room so that it goes away with that room, not with
        // whichever scene is active.
        SceneManager.MoveGameObjectToScene(body, scene);
        tk2dBaseSprite.AddComponent<tk2dSprite>(body, collection, spriteId);
        var scale = Brain.Scale.K;
        body.transform.localScale = new Vector3(scale, scale, 1f);
        body.transform.position = new Vector3(LieX, Floor, LieZ);
        var mesh = body.GetComponent<MeshRenderer>();
        if (mesh != null)
        {
            // This shifts him so his drawing's lowest edge rests SeatSink below the floor. With
            // bounds starting at y 18.7, he moves up by 20 - 0.05 - 18.7 = 1.25.
            body.transform.position += Vector3.up * (Floor - SeatSink - mesh.bounds.min.y);
            var bossMesh = boss.GetComponent<MeshRenderer>();
            if (bossMesh != null)
            {
                mesh.sortingLayerID = bossMesh.sortingLayerID;
                mesh.sortingOrder = bossMesh.sortingOrder;   // his layer and order.
            }
        }
        Wither(body, collection.spriteDefinitions[spriteId]);
        return body;
    }

    // Looks the drawing's own square up on its sheet, so the repaint holds only there.
    static void Wither(GameObject body, tk2dSpriteDefinition drawing)
    {
        var sheet = drawing.material?.mainTexture;
        if (sheet == null || drawing.uvs == null || drawing.uvs.Length == 0)
        {
            BonemasterPlugin.Log.LogWarning("corpse: his drawing's sheet is not to hand; he keeps his colours");
            return;
        }
        // The drawing's box on its sheet is found as the min and max of its UV corners, which are
        // shares of the sheet from 0 to 1.
        var left = float.MaxValue;
        var right = float.MinValue;
        var bottom = float.MaxValue;
        var top = float.MinValue;
        foreach (var uv in drawing.uvs)
        {
            left = Mathf.Min(left, uv.x);
            right = Mathf.Max(right, uv.x);
            bottom = Mathf.Min(bottom, uv.y);
            top = Mathf.Max(top, uv.y);
        }
        int sheetWidth = sheet.width, sheetHeight = sheet.height;
        // Shares become pixel columns and rows, widened by Margin. Left 0.25 and right 0.3 on a
        // 2048-wide sheet give x0 = 512 - 2 = 510 and x1 = ceil(614.4) + 2 = 617.
        int x0 = Mathf.FloorToInt(left * sheetWidth) - Margin, x1 = Mathf.CeilToInt(right * sheetWidth) + Margin;
        int row0 = Mathf.FloorToInt(bottom * sheetHeight) - Margin, row1 = Mathf.CeilToInt(top * sheetHeight) + Margin;
        var repaint = body.AddComponent<Repaint>();
        repaint.Look = Look;
        repaint.OnlyWorn = true;
        // The lambda captures the box, passes it to Withered.Paint and hands back the same pixel
        // array it was given.
        repaint.Paint = (px, w, h) => { Withered.Paint(px, w, h, x0, x1, row0, row1); return px; };
    }

    // A copy of her memory's entry, moved beside him, whose thread marks when it is entered by his corpse.
    GameObject? Entry(Scene scene, GameObject here)
    {
        var thread = here.transform.Find(Thread);
        if (thread == null)
        {
            return null;
        }
        // Instantiated under an inactive holder so nothing on the copy wakes before it is set up.
        var holder = new GameObject("Bonemaster Entry (holder)");
        holder.SetActive(false);
        var entry = Object.Instantiate(here, holder.transform);
        entry.name = "Bonemaster Entry";
        foreach (var hers in HersAlone)
        {
            var drop = entry.transform.Find(hers);
            if (drop != null)
            {
                Object.DestroyImmediate(drop.gameObject);
            }
        }
        // PersistentBoolItem components are removed from the copy, including those on inactive
        // children, before the copy ever wakes.
        foreach (var pickup in entry.GetComponentsInChildren<PersistentBoolItem>(true))
        {
            Object.DestroyImmediate(pickup);
        }
        // The copy is moved so that its thread lands at LieX; her own thread stays where it is.
        entry.transform.position = here.transform.position + new Vector3(LieX - thread.transform.position.x, 0f, 0f);
        // The copy is unparented with its world position kept and moved into her room, and it is
        // activated only after that.
        entry.transform.SetParent(null, true);
        SceneManager.MoveGameObjectToScene(entry, scene);
        Object.Destroy(holder);
        entry.SetActive(true);
        var memory = entry.transform.Find(Thread).gameObject;
        var machine = PlayMakerFSM.FindFsmOnGameObject(memory, ThreadFsm);
        if (machine == null)
        {
            BonemasterPlugin.Log.LogWarning("corpse: her thread's copy has no machine; it can't open his memory");
            Object.Destroy(entry);
            return null;
        }
        // This points the copy at his inscription cell. It can open the memory only if the player
        // holds the Elegy when the room loads.
        machine.FsmVariables.FindFsmString("Song Cell").Value = SongCell;
        machine.FsmVariables.FindFsmBool("Allow Memory Enter").Value = PlayerData.instance.GetBool(Elegy);
        memory.AddComponent<Taking>().Set(machine, () => ByCorpse = true);
        // Her entry point shown in place, its appear clip held at its end and its particles cleared.
        var door = entry.transform.Find(Appear);
        if (door != null)
        {
            door.gameObject.SetActive(true);
            var animator = door.GetComponent<Animator>();
            if (animator != null)
            {
                // Playing at normalized time 1 jumps to the clip's end, and Update(0) applies that
                // pose at once instead of on the animator's next tick.
                animator.Play(AppearClip, 0, 1f);
                animator.Update(0f);
            }
            foreach (var particles in door.GetComponentsInChildren<ParticleSystem>(true))
            {
                particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
        else
        {
            BonemasterPlugin.Log.LogWarning("corpse: her entry point has no \"" + Appear + "\"");
        }
        var zone = entry.transform.Find(Zone);
        if (zone != null)
        {
            zone.gameObject.SetActive(true);
        }
        else
        {
            BonemasterPlugin.Log.LogWarning("corpse: her entry point has no \"" + Zone + "\"");
        }
        return memory;
    }

    // Parts of her entry that the copy drops.
    static readonly string[] HersAlone = { "Ant Queen BG NPC", "Walk Area" };

    /// <summary>
    /// The path must contain a slash. The text before it is matched to root names and the rest is
    /// found below that root; for "Memory Group/here", that is child "here" of a root named "Memory
    /// Group".
    /// </summary>
    static GameObject? Find(Scene scene, string path)
    {
        int slash = path.IndexOf('/');
        foreach (var root in scene.GetRootGameObjects())
        {
            if (root.name == path[..slash])
            {
                var node = root.transform.Find(path[(slash + 1)..]);
                if (node != null)
                {
                    return node.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// It polls its machine every frame and fires the callback the first frame the active state is
    /// the entering state. marked stops it from firing again, and nothing fires before Set.
    /// </summary>
    sealed class Taking : MonoBehaviour
    {
        PlayMakerFSM? fsm;
        System.Action? entered;
        bool marked;

        public void Set(PlayMakerFSM machine, System.Action onEntered)
        {
            fsm = machine;
            entered = onEntered;
        }

        void Update()
        {
            if (marked || fsm == null || fsm.ActiveStateName != Entering)
            {
                return;
            }
            marked = true;
            entered!.Invoke();
        }
    }
}
