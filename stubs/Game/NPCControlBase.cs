/*
 * Stand-in for the game's own types: NPCControlBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class NPCControlBase : InteractableBase
{
    public virtual bool AllowMovePlayer { get; set; }
    public virtual void OnEndDialogue() {  }
    public virtual void OnStartDialogue() {  }
}
