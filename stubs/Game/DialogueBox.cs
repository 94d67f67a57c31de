/*
 * Stand-in for the game's own types: DialogueBox.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class DialogueBox : MonoBehaviour
{
    public static void StartConversation(string text, NPCControlBase instigator, bool overrideContinue, DialogueBox.DisplayOptions displayOptions) {  }
    public struct DisplayOptions
    {
        public TextAlignmentOptions Alignment;
        public bool ShowDecorators;
        public Color TextColor;
    }
}
