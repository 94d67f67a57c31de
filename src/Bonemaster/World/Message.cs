/*
 * Places a readable message before the boss's seat. Want must run ahead of the scene so the game's
 * sheened pickup can be borrowed; Lay then builds a stripped copy of that pickup as the visible
 * item and, only when that succeeds, a separate trigger object at the same x that carries a
 * Reader. Reading opens a one-page conversation with Line, and the Reader's own prompt stays
 * switched off until that conversation ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bonemaster.World
{
    // A message lying before the seat: reading it opens a one-page
    // conversation with the Bonemaster's line.
    internal static class Message
    {
        // The line, in the game's own markup: `<page>` paginates long text.
        private const string Line = "Hunter, and kin of usurpers...<page>I shall torment you in a realm of your own making.";

        /// <summary>
        /// The same name keys the Borrow request in Want and both lookups in Item, so the three
        /// must stay in step.
        /// </summary>
        private const string Sheen = "Collectable Item Pickup Instant"; // the game's sheened pickup
        private const string SheenFile = "localpoolprefabs_assets_areabone";

        /// <summary>
        /// These offsets are world units from seatX and floor; with the seat at x = 12, the item
        /// and its prompt both sit at x = 8.
        /// </summary>
        private const float Before = -4f;   // in front of the seat
        private const float ItemAbove = 0.17f; // over the floor
        private const float Reach = 1.6f;   // prompt span across the item
        private const float ReachUp = 3f;   // top of the prompt's reach
        private const float PromptAbove = 4.32f; // prompt marker over the item

        private const int DetectorLayer = 13; // Interactive Object Detector — the game's interaction plane

        // Called ahead of the scene: ask for the sheen and its atlas.
        public static void Want()
        {
            BossKit.World.Borrow.Ask<GameObject>(Sheen, SheenFile, "shiny_item_anims.spriteatlas_");
        }

        // In the scene: the item with its sheen, and the prompt over it.
        public static void Lay(Scene scene, float seatX, float floor)
        {
            var x = seatX + Before;
            if (Item(scene, x, floor) == null) return;
            Prompt(scene, x, floor);
        }

        // The game's own sheened item, stripped to its sprite and animation:
        // its children, scripts and other components are gone, its body too,
        // so nothing of it can shove you off the floor.
        private static GameObject Item(Scene scene, float x, float floor)
        {
            // A borrowed copy is preferred; BossKit.Core.Pool.Find is tried only when Borrow.Get
            // yields null.
            var source = BossKit.World.Borrow.Get<GameObject>(Sheen) ?? BossKit.Core.Pool.Find(Sheen);
            if (source == null)
            {
                // Without the sheen there is no message: say so.
                BonemasterPlugin.Log.LogWarning("message: the game's \"Collectable Item Pickup Instant\" is not to hand; no message");
                return null;
            }

            // The copy inherits the template's inactive state, so none of its scripts wake before
            // they are stripped; the template is then put back as it was found.
            var was = source.activeSelf;
            source.SetActive(false); // a template that wakes would run its own setup
            var item = Object.Instantiate(source);
            source.SetActive(was);

            item.name = "Bonemaster Message";
            SceneManager.MoveGameObjectToScene(item, scene);

            // Runs backwards because DestroyImmediate removes each child at once, shifting the
            // indices of those after it.
            for (var i = item.transform.childCount - 1; i >= 0; i--)
                Object.DestroyImmediate(item.transform.GetChild(i).gameObject);
            foreach (var b in item.GetComponents<MonoBehaviour>())
                Object.DestroyImmediate(b);
            // Rigidbody2D survives this filter and is removed on its own just below, so only
            // Transform, SpriteRenderer and Animator remain.
            foreach (var c in item.GetComponents<Component>())
                if (!(c is Transform || c is SpriteRenderer || c is Animator || c is Rigidbody2D))
                    Object.DestroyImmediate(c);
            var body = item.GetComponent<Rigidbody2D>(); // it stays where it is laid
            if (body != null) Object.DestroyImmediate(body);

            item.transform.position = new Vector3(x, floor + ItemAbove, 0f);
            // Activated only after stripping, so just the sprite and its animation come alive.
            item.SetActive(true);
            return item;
        }

        // The prompt over it: an open-reach box on the game's interaction
        // plane, paired to a script that talks and frees you.
        private static void Prompt(Scene scene, float x, float floor)
        {
            var prompt = new GameObject("Bonemaster Message Prompt") { layer = DetectorLayer };
            SceneManager.MoveGameObjectToScene(prompt, scene);
            prompt.transform.position = new Vector3(x, floor, 0f);

            // The trigger box is 1.6 wide and 3 tall, raised by half its height so it spans floor
            // to floor + 3 and x − 0.8 to x + 0.8.
            var box = prompt.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(Reach, ReachUp);
            box.offset = new Vector2(0f, ReachUp / 2f);

            var marker = new GameObject("Prompt Marker");
            marker.transform.SetParent(prompt.transform, false);
            // The prompt's origin sits on the floor, so 4.32 + 0.17 = 4.49 puts the marker 4.32
            // above the item.
            marker.transform.localPosition = new Vector3(0f, PromptAbove + ItemAbove, 0f);

            // Label and marker are set through the InteractableBase view of the Reader.
            var reader = (InteractableBase)prompt.AddComponent<Reader>();
            reader.InteractLabel = InteractableBase.PromptLabels.Read;
            reader.PromptMarker = marker.transform;
        }

        // The read itself: a conversation of a single page. The player is
        // left where they stand; the conversation's end re-enables the
        // prompt that opened it.
        private sealed class Reader : NPCControlBase
        {
            public override bool AllowMovePlayer => false;

            public override void OnStartDialogue()
            {
                // Interaction goes off before the box opens so the prompt cannot start a second
                // conversation; OnEndDialogue is the only place it comes back on.
                DisableInteraction();
                DialogueBox.StartConversation(Line, this, false, new DialogueBox.DisplayOptions
                {
                    Alignment = TMProOld.TextAlignmentOptions.Top,
                    ShowDecorators = true,
                    TextColor = Color.white
                });
            }

            public override void OnEndDialogue() => EnableInteraction();
        }
    }
}
