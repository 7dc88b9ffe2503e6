/*
 * Shows the grave only once the shared NPC state has a death_lover field; otherwise it is parked
 * at cell 0,0 fully transparent. Interacting plays the dark-house status effect and holds
 * Doctor.interacting true until that effect ends.
 */
using DG.Tweening;

public class NPCGrave : Behavior {

    public NPCGrave ()
    {
    }

    public override void init(DORLERIO_GameObject _gobject)
    {
        if (!Main.npcs.getNPCState("$shared").HasField("death_lover"))
        {
            _gobject.moveTo(0, 0, 0, null, null, null, true);
            _gobject.the_sprite.alpha = 0;
        }
        else
        {
            _gobject.moveTo(4, 5, 0, null, null, null, true);
            _gobject.the_sprite.alpha = 1;
        }
    }

    public override void interact(DORLERIO_GameObject _gobject)
    {
        Doctor.interacting = true;
        _gobject.game.the_ui.doStatusEffectDarkHouse(delegate
        {
            Doctor.interacting = false;
        }, null);
    }
}
