/*
 * His move menus. Each move adds its Offers while it builds; once every part has built, Build
 * puts a picker over the offers of each range in place of the stock picker in "Close Range",
 * "Far Range" and "Above Range", with the kit's shared miss counts, leads each offered event to
 * its state from there and fills the rig's Entry. The Wall offers get a menu state of their own,
 * which the range menus hand over to while the hero is on a wall and a wall offer weighs anything.
 * Every return to his move end clears Moved.
 */
using System.Collections.Generic;
using System.Linq;
using BossKit.Core;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;

namespace Bonemaster.Boss;

/// <summary>
/// What he may pick in each range: the offers the moves made, installed as pickers on his
/// machine once all of them are in.
/// </summary>
internal sealed class Menus
{
    private const string WallMenu = "Wall Range";
    private const string ToWall = "WALL";

    /// <summary>His stock range checks end in these menu states.</summary>
    private static readonly (Ranges Range, string State)[] Stock =
    [
        (Ranges.Close, "Close Range"), (Ranges.Far, "Far Range"), (Ranges.Above, "Above Range"),
    ];

    private readonly List<Offer> offers = new();

    public void Add(Offer o) => offers.Add(o);

    /// <summary>Installs the menus; runs after every part has built.</summary>
    public void Build(Kit k)
    {
        // Practice sends a move's event to the first state given for it.
        foreach (var o in offers) k.Entry.TryAdd(o.Event, o.To);
        var wall = In(Ranges.Wall);
        var wallMenu = wall.Length > 0 ? k.New("Hub", WallMenu) : null;
        if (wallMenu != null) Install(k, wallMenu, wall);
        foreach (var (range, name) in Stock)
        {
            var state = k.Fsm.Fsm.GetState(name);
            var mine = In(range);
            // A range nobody offers a move in keeps its stock picker.
            if (state == null || mine.Length == 0)
            {
                BonemasterPlugin.Log.LogWarning($"menus: {name} keeps his stock picker");
                continue;
            }
            foreach (var stock in StockPicker.In(state)) stock.Action.Enabled = false;
            if (wallMenu != null)
            {
                state.AddAction(new Do
                {
                    What = "",
                    Enter = () =>
                    {
                        if (k.HeroOnWall && wall.Any(o => o.Weight(k.Phase) > 0)) k.Fsm.SendEvent(ToWall);
                    },
                });
                state.AddTransition(ToWall, WallMenu);
            }
            Install(k, state, mine);
        }
        k.MoveEnd.InsertAction(0, new Do { What = "", Enter = () => k.Moved = false });
    }

    private Offer[] In(Ranges range) => offers.Where(o => (o.Ranges & range) != 0).ToArray();

    // A picker over the offers, after the state's own actions, each offer's event leading to its
    // state; the weight is read for his phase at each pick.
    private static void Install(Kit k, FsmState state, Offer[] mine)
    {
        foreach (var o in mine)
            if (!state.ChangeTransition(o.Event, o.To)) state.AddTransition(o.Event, o.To);
        Table.Add(state, false, k.Owed, mine.Select(o =>
            new Option(o.Event, () => o.Weight(k.Phase), o.MaxInARow, o.ForcedAfter, o.Name)).ToArray());
        BossKit.Kit.Info($"menus: {state.Name}: " + string.Join(", ", mine.Select(o =>
            o.From == null ? o.Name : $"{o.Name} from {o.From():0.#}")));
    }
}
